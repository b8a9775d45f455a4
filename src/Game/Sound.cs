/*
 * Turns three named sounds into MP3 files under the settings folder and plays one by pointing a
 * shared MediaElement at that file's path. Each file is extracted from embedded resources only the
 * first time it is missing. The constructor must run first so the paths exist. Play maps a
 * SoundType to the matching PlayX method, and each PlayX only swaps the element's Source.
 */
using System;
using System.IO;
using System.Windows.Controls;

using DorreTor.Module;

namespace DorreTor.Game
{
    /// <summary>
    /// 声音
    /// </summary>
    public class Sound
    {
        private MediaElement Media;
        private string Press;
        private string Move;
        private string Winner;
        public Sound(MediaElement media)
        {
            this.Press = Load("press");
            this.Move = Load("move");
            this.Winner = Load("winner");
            media.Play();
            this.Media = media;
        }

        /// <summary>
        /// Returns the MP3 path for name, writing the resource's bytes to it only when the file is
        /// absent, so later runs reuse the copy already on disk.
        /// </summary>
        private string Load(string name)
        {
            string path = Path.Combine(Common.SettingsFolder, name + ".mp3");
            if (!File.Exists(path))
            {
                System.Resources.ResourceManager resource = new System.Resources.ResourceManager(typeof(Properties.Resources));
                byte[] data = (byte[])resource.GetObject(name);
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    fs.Write(data, 0, data.Length);
                }
            }

            return path;
        }

        public void PlayPress()
        {
            this.Media.Source = new Uri(this.Press, UriKind.RelativeOrAbsolute);
        }

        public void PlayMove()
        {
            this.Media.Source = new Uri(this.Move, UriKind.RelativeOrAbsolute);
        }

        public void PlayWinner()
        {
            this.Media.Source = new Uri(this.Winner, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// A value outside the three enum members matches no case and leaves the current source
        /// unchanged.
        /// </summary>
        public void Play(SoundType type)
        {
            switch (type)
            {
                case SoundType.Press:
                    this.PlayPress();
                    break;

                case SoundType.Move:
                    this.PlayMove();
                    break;

                case SoundType.Winner:
                    this.PlayWinner();
                    break;
            }
        }

        public enum SoundType
        {
            Press = 0,
            Move = 1,
            Winner = 2
        }
    }
}
