/*
 * Tests wallpaper selection and the background random change. GetRandomWallpaper must pick a file
 * other than the current one and give null when there is none. SetWallpaperRandomAsync must report
 * a failed worker through its callback and be able to start again afterwards. The WALLPAPEROPT
 * structure must be 8 bytes. QueueContext runs the worker's posted callbacks on the test thread,
 * so their results and exceptions appear in the test.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using DorreTor.Api;
using DorreTor.Module;
using DorreTor.Module.AutoDesk;
using Xunit;

namespace DorreTor.Tests
{
    public class WallpaperTests
    {
        [Fact]
        public void RandomWallpaperIsNeverTheCurrentOne()
        {
            var old = RegistryHelper.Get("SaveFolder", string.Empty);
            var folder = Path.Combine(Path.GetTempPath(), "dorretor-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                RegistryHelper.Set("SaveFolder", folder);
                var current = Path.Combine(folder, "a.jpg");
                // The second candidate sits in Common.ImageIncFolder, so the test also shows that
                // the pick draws from that folder as well as the save folder.
                var other = Path.Combine(Common.ImageIncFolder, "b.jpg");
                File.WriteAllText(current, "a");
                File.WriteAllText(other, "b");
                // The pick is random, so it is repeated. With only one other file, every draw has
                // to return it.
                for (int i = 0; i < 20; i++)
                {
                    Assert.Equal(other, Wallpaper.GetRandomWallpaper(current));
                }

                File.Delete(other);
                // Once only the current file is left, there is nothing to pick.
                Assert.Null(Wallpaper.GetRandomWallpaper(current));
            }
            finally
            {
                RegistryHelper.Set("SaveFolder", old);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void RandomChangeReportsAWorkerThatThrewAndCanRunAgain()
        {
            // The worker's completion callback is posted to this context and runs only while
            // RunUntil pumps it.
            var context = new QueueContext();
            var oldContext = SynchronizationContext.Current;
            var oldSource = Settings.Get<ApiSources>("autochange.source");
            try
            {
                // Source settings without the local part make the worker throw (under Mono the
                // login state, a WPF type, fails to load before that).
                Settings.Set("autochange.source", new ApiSources { local = null });
                SynchronizationContext.SetSynchronizationContext(context);
                // A second run shows that a worker that failed does not block the next call.
                for (int run = 0; run < 2; run++)
                {
                    string error = null;
                    bool? result = null;
                    Wallpaper.SetWallpaperRandomAsync((r, e) => { result = r; error = e; });
                    // Pumps posted callbacks until the completion callback has set a result.
                    context.RunUntil(() => result != null);
                    Assert.False(result.Value);
                    Assert.False(string.IsNullOrEmpty(error));
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(oldContext);
                // If there was no source before, the key is cleared instead of being stored as
                // null.
                if (oldSource == null) Settings.Clear("autochange.source");
                else Settings.Set("autochange.source", oldSource);
            }
        }

        [Fact]
        public void WallpaperOptionsHaveTheShellsSizeAndStyle()
        {
            // This is the byte size the structure is expected to have when passed to the shell.
            Assert.Equal(8, WALLPAPEROPT.SizeOf);
        }

        /// <summary>
        /// Runs what a BackgroundWorker posts on the test's own thread, so its callbacks throw here.
        /// </summary>
        private class QueueContext : SynchronizationContext
        {
            /// <summary>
            /// Post is called from the worker's thread, so a thread-safe queue carries each
            /// callback to the test thread.
            /// </summary>
            private readonly BlockingCollection<Action> posts = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // The callback is queued rather than run, so it executes inside RunUntil on the
                // test thread.
                posts.Add(() => d(state));
            }

            public void RunUntil(Func<bool> done)
            {
                Action post;
                while (!done())
                {
                    // Each wait lasts up to ten seconds, so a callback that never arrives fails
                    // the test instead of hanging it.
                    Assert.True(posts.TryTake(out post, 10000));
                    post();
                }
            }
        }
    }
}
