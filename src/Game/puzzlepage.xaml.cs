/*
 * Game page that lays out sixteen PuzzleItem tiles on CanvasRoot, adds each tile's two animations
 * to one shared storyboard, and hands mouse input to an IPuzzle object chosen by the puzzle type.
 * Moves only set animation targets, then StartAnmi plays the storyboard; when it completes,
 * CheckSucceeded counts tiles at home and, once all are, stops the clock, submits the score and
 * asks whether to restart. A 500 ms timer redraws the progress, step and time text. Holding the
 * mouse for one second without moving more than 10 pixels shows the full picture until release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using DorreTor.Module;
using DorreTor.Api;
namespace DorreTor.Game
{
    public sealed partial class PuzzlePage : Page, IPuzzleRoot, INotifyPropertyChanged
    {
        /// <summary>
        /// Cleared on a win so Update stops adding time; Reset sets it again.
        /// </summary>
        private bool clockRunning = true;
        private IList<PuzzleItem> _Puzzles;
        private IPuzzle puzzle;
        /// <summary>
        /// Position of the last mouse press, used to tell a long press from a drag.
        /// </summary>
        private Point point = new Point();
        /// <summary>
        /// Holds AnimX and AnimY of every tile, so all pending moves play together in one run.
        /// </summary>
        private Storyboard mStory;
        private DispatcherTimer mTimer;
        private Sound mSound;
        private PuzzleInfo info;
        private int _Step;

        /// <summary>
        /// Defaults, replaced in the constructor by any non-empty addresses from the API settings.
        /// </summary>
        private string SetUrl = "http://scores.example/android.php?a=setscore";
        private string GetUrl = "http://scores.example/android.php?a=getscore";

        public PuzzlePage(PuzzleType type, string key)
        {
            InitializeComponent();
            if (App.CurrentApp.Api != null
                && App.CurrentApp.Api.game != null
                && App.CurrentApp.Api.game.puzzle != null
                )
            {
                if (!string.IsNullOrEmpty(App.CurrentApp.Api.game.puzzle.get_score))
                {
                    GetUrl = App.CurrentApp.Api.game.puzzle.get_score;
                }
                if (!string.IsNullOrEmpty(App.CurrentApp.Api.game.puzzle.set_score))
                {
                    SetUrl = App.CurrentApp.Api.game.puzzle.set_score;
                }
            }
            mSound = new Sound(Media);
            Puzzles = new List<PuzzleItem>(16);
            mStory = new Storyboard();
            mStory.Completed += new EventHandler(mStory_Completed);
            // The tile count is fixed at sixteen here; tile i starts in cell i until Reset
            // shuffles them.
            for (int i = 0; i < 16; i++)
            {
                PuzzleItem p = new PuzzleItem(i);
                mStory.Children.Add(p.AnimX);
                mStory.Children.Add(p.AnimY);
                CanvasRoot.Children.Add(p.Canvas);
                Puzzles.Add(p);
            }
            this.RootPanel.MouseDown += new MouseButtonEventHandler(RootPanel_MouseDown);
            this.RootPanel.MouseMove += new MouseEventHandler(RootPanel_MouseMove);
            this.RootPanel.MouseUp += new MouseButtonEventHandler(RootPanel_MouseUp);
            this.CanvasRoot.SizeChanged += new SizeChangedEventHandler(CanvasRoot_SizeChanged);           
          
            this.DataContext = this;
            // Started on each mouse press and stopped on release or on a move of more than 10
            // pixels, so a tick means the press lasted one second.
            mLongPressTimer = new DispatcherTimer();
            mLongPressTimer.Interval = TimeSpan.FromSeconds(1);
            mLongPressTimer.Tick += new EventHandler(mLongPressTimer_Tick);
            info = new PuzzleInfo()
            {
                key = key,
                type = type
            };
            // The puzzle object gets this page as its root and handles all tile input from here
            // on.
            this.puzzle = IPuzzle.Create(this, info.type);
            FileInfo mFileInfo = new FileInfo(System.IO.Path.Combine(Common.SettingsFolder, "Puzzle.jpg"));
            BitmapImage image = new BitmapImage();
            var stream = Common.ConvertFileToMemory(mFileInfo.FullName);
            using (stream)
            {
                image.BeginInit();
                // Important. Specify the CacheOption
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                // With OnLoad the bitmap is fully read during EndInit, so the stream can be
                // disposed when the using block ends, and Freeze makes the bitmap read-only.
                image.Freeze();
            }

            for (int i = 0; i < Puzzles.Count; i++)
            {
                var p = Puzzles[i];
                // In block mode tile 0 gets a black background instead of the picture and serves
                // as the blank.
                if (i == 0 && puzzle.BlockMode)
                {
                    p.BackBorder.Background = new SolidColorBrush(Colors.Black);
                }
                else
                {
                    p.Image.Source = image;
                }

                // Before layout ActualWidth and ActualHeight are 0, so this call changes nothing
                // and the tiles keep their 640 x 480 defaults until CanvasRoot's SizeChanged
                // supplies a real size.
                Puzzles[i].Reset(PuzzleWidth, PuzzleHeight);
            }
            ImageBackground.Source = image;
            CanvasRoot.SizeChanged += new SizeChangedEventHandler(CanvasRoot_SizeChanged);
            mTimer = new DispatcherTimer();
            mTimer.Interval = TimeSpan.FromMilliseconds(500);
            mTimer.Tick += (s, e) =>
            {
                this.Update();
            };
            mTimer.Start();
            // Shuffles the tiles, clears the counters, starts the storyboard and requests the best
            // score.
            Reset();
            this.Unloaded += new RoutedEventHandler(PuzzlePage_Unloaded);
            this.Loaded += PuzzlePage_Loaded;
        }

        void PuzzlePage_Loaded(object sender, RoutedEventArgs e)
        {
            // These settings are changed while the page is shown and restored on Unloaded, where
            // the clock stops too.
            mTimer.Start();
            App.Root.IsMove = false;
            App.Root.User.Visibility = Visibility.Collapsed;
        }

        void PuzzlePage_Unloaded(object sender, RoutedEventArgs e)
        {
            mTimer.Stop();
            App.Root.IsMove = true;
            App.Root.User.Visibility = Visibility.Visible;
        }

 

        private void mLongPressTimer_Tick(object sender, EventArgs e)
        {
            mLongPressTimer.Stop();
            // Hiding the tiles uncovers the full picture; because CanvasRoot is then hidden, the
            // following MouseUp shows it again without passing a tap to the puzzle.
            CanvasRoot.Visibility = System.Windows.Visibility.Hidden;
            ImageBackground.Opacity = 1;
        }
        /// <summary>  
        /// 产生一个从min到max的长度为max的随机排序整数数组，数组的各个位都不等于下标  
        /// </summary>  
        /// <param name="min">随机最小数</param>  
        /// <param name="max">随机最大数</param>  
        /// <returns></returns>  
        public int[] RandomOrder(int min, int max)
        {
            // Cells below min are not shuffled and end up holding their own index, while cells min
            // to max - 1 get a random order of the values min to max - 1. For example, min 1 and
            // max 16 gives order[0] = 0 and a shuffle of 1 to 15 in order[1] to order[15].
            int[] order = new int[max];
            int[] remaining = new int[max - min];
            for (int i = min; i < max; i++)
            {
                remaining[i - min] = i;
            }
            Random ran = new Random((int)DateTime.Now.Ticks);
            //i 为循环次数  
            int len = max - min;
            // Each pass takes a random one of the len values still unused and shifts the later
            // values down over it, so no value is picked twice.
            for (int i = min; i < max; i++)
            {
                int k = ran.Next(len);
                order[i] = remaining[k];
                //重排数组  
                for (int j = k; j < remaining.Length - 1; j++)
                {
                    remaining[j] = remaining[j + 1];
                }
                len--;
            }
            //修改不合法的数据，当数组下标刚好等于数组值时，左右移一位  
            int t;
            // A cell holding its own index swaps with the next cell, or with the previous cell
            // when it is the last one.
            for (int i = 0; i < max; i++)
            {
                if (i < min)
                {
                    order[i] = i;
                }
                else if (i == order[i])
                {
                    if (i == order.Length - 1)
                    {
                        t = order[i];
                        order[i] = order[i - 1];
                        order[i - 1] = t;
                    }
                    else
                    {
                        t = order[i];
                        order[i] = order[i + 1];
                        order[i + 1] = t;
                    }
                }
            }
            return order;
        }
        private void Reset()
        {
            // Block mode keeps tile 0, the blank, in cell 0 and shuffles only tiles 1 to 15.
            int[] s = RandomOrder(puzzle.BlockMode ? 1 : 0, 16);
            if (puzzle.BlockMode)
            {
                // The blank starts and ends in slot 0, so sliding solves only an even deal. An
                // odd one swaps tile 1 with a tile b where neither lands on its own slot.
                int inversions = 0;
                for (int i = 1; i < s.Length; i++)
                {
                    for (int j = i + 1; j < s.Length; j++)
                    {
                        if (s[i] > s[j]) inversions++;
                    }
                }
                // Swapping two entries changes the inversion count by an odd number, so an odd
                // count becomes even.
                if (inversions % 2 == 1)
                {
                    int b = 2;
                    while (s[b] == 1 || b == s[1]) b++;
                    int t = s[1];
                    s[1] = s[b];
                    s[b] = t;
                }
            }
            for (int i = 0; i < s.Length; i++)
            {
                // Only the blank is marked in block mode; other modes start with nothing selected.
                Puzzles[i].IsSelected = puzzle.BlockMode ? i == 0 : false;
                // Tile i is sent to cell s[i]; the move plays when StartAnmi runs below.
                Puzzles[i].MoveWithAnim(s[i]);
            }
            clockRunning = true;
            CurrentTime = DateTime.Now.Ticks;
            ElapsedTicks = 0;
            Progress = 0;
            _Step = 0;
            StartAnmi();
            HttpPuzzleScroe();
        }
        private void CanvasRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
          
            // Each tile is rescaled to the new canvas size, and the storyboard is run so the tiles
            // animate to their recomputed positions.
            foreach (PuzzleItem p in Puzzles)
            {
                p.Reset(e.NewSize.Width, e.NewSize.Height);
            }
            StartAnmi();
        }
        /// <summary>
        /// Size of the tile area, while IPuzzleRoot.WindowWidth and WindowHeight read RootPanel
        /// instead.
        /// </summary>
        public double PuzzleWidth
        {
            get
            {
                return CanvasRoot.ActualWidth;
            }
        }
        public double PuzzleHeight
        {
            get
            {
                return CanvasRoot.ActualHeight;
            }
        }
        private void RootPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mLongPressTimer.Stop();
            // A release that ends a long press arrives with CanvasRoot hidden and is not treated
            // as a tap.
            if (CanvasRoot.Visibility == System.Windows.Visibility.Visible)
            {
                puzzle.ManipulationCompleted(e.GetPosition(RootPanel));
            }
            ImageBackground.Opacity = 0;
            CanvasRoot.Visibility = System.Windows.Visibility.Visible;
        }

        private void RootPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var p = e.GetPosition(RootPanel);
                // Subtracting the points gives a Vector; moving more than 10 pixels from the press
                // cancels the long press, and every move is still passed on while the left button
                // is down.
                if ((point - p).Length > 10)
                {
                    mLongPressTimer.Stop();
                }
                puzzle.ManipulationUpdated(p);
            }

        }

        /// <summary>
        /// Records the press point, restarts the long-press count and passes the press to the
        /// puzzle object.
        /// </summary>
        private void RootPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(RootPanel);
            point.X = p.X;
            point.Y = p.Y;
            // Stop then Start restarts the one-second count from this press.
            mLongPressTimer.Stop();
            mLongPressTimer.Start();
            puzzle.ManipulationStarted(p);
        }
        void mStory_Completed(object sender, EventArgs e)
        {
            // Runs after every storyboard run, so the check sees tiles after they reach their
            // cells.
            CheckSucceeded();
            Update();
        }

        public IList<PuzzleItem> Puzzles
        {
            get { return _Puzzles; }
            private set
            { _Puzzles = value; }
        }
        public void StartAnmi()
        {
            mStory.Begin();
        }
        /// <summary>
        /// Counts one move; the puzzle classes call it after each move.
        /// </summary>
        public void Step()
        {
            _Step++;
        }
        /// <summary>
        /// Game time in ticks, added to by Update while clockRunning is true.
        /// </summary>
        private long ElapsedTicks;
        /// <summary>
        /// Clock reading at the last Update, which marks the start of the next interval to add.
        /// </summary>
        private long CurrentTime;
        /// <summary>
        /// Number of tiles in their home cell at the last check, out of 16.
        /// </summary>
        private int Progress;
        /// <summary>
        /// The text shows the total before this call's time is added. CurrentTime is always
        /// refreshed, so time while clockRunning is false is never counted later.
        /// </summary>
        private void Update()
        {
            // ElapsedTicks holds ticks, not seconds. For example, a 500 ms timer tick adds about
            // 5,000,000.
            TimeSpan ts = TimeSpan.FromTicks(ElapsedTicks);
            TextProgress.Text = String.Format("进度： {0}/{1}\n步数： {2}步\n时间： {3}", Progress, 16, _Step,FormatTime(ts));
            if (clockRunning)
                ElapsedTicks += (DateTime.Now.Ticks - CurrentTime);
            CurrentTime = DateTime.Now.Ticks;
        }

        private void CheckSucceeded()
        {
            int progress = 0;
            bool isSucceeded = true;
            foreach (PuzzleItem p in Puzzles)
            {
                if (p.IsSucceed)
                {
                    progress++;
                }
                else
                {
                    isSucceeded = false;
                }
            }
            Progress = progress;
            if (isSucceeded)
            {
                // clockRunning is cleared before Update, so this call only redraws the text, and
                // the final time is the total added at the last timer tick.
                clockRunning = false;
                this.Update();
                mSound.PlayWinner();
                // Busy raises PropertyChanged for bindings on this page and stays true until the
                // reply handler runs.
                this.Busy = true;
                // SubmitScore runs this with the parsed reply, or with null at once when there is
                // no key.
                Action<ApiGame> action = (game) =>
                    {
 
                        this.Busy = false;
                        Common.Echo(game);
                        var message = string.Empty;
                        if (game != null)
                        {

                            // State 0 shows the play count and both rankings; any other state
                            // shows the server's info text.
                            if (game.state == 0)
                            {
                                message += string.Format("已有{0}人次玩过\n步数： {1}步(排名： {2})\n时间： {3}(排名： {4})", game.headcount, _Step, game.step_ranking, FormatTime(TimeSpan.FromTicks(ElapsedTicks)), game.time_ranking);
                            }
                            else {
                                message += game.info;
                            }

                        }
                        // The restart question is always asked, even when game is null.
                        message += "\n要重新开始吗?";

                        // Yes reshuffles on this page; No returns to the previous page.
                        if (MessageBox.Show(message,
                                "恭喜您完成了",
                          MessageBoxButton.YesNo
                              ) == MessageBoxResult.Yes)
                        {
                            Reset();
                        }
                        else
                        {
                            NavigationService.GoBack();
                        }
                    };
                this.SubmitScore(action);
            }
        }
        private void SubmitScore(Action<ApiGame> action)
        {

            // Without a key nothing is sent, and the action still runs with null.
            if (!string.IsNullOrEmpty(info.key))
            {
                string param = "client_id=YOUR_CLIENT_ID";
                param += "&image_id=" + Uri.EscapeDataString(info.key);
                param += "&play_type=" + (int)info.type;
                param += "&step_score=" + _Step;
                // Time is sent in whole seconds, truncated: 95.7 s is sent as 95.
                param += "&time_score=" + (int)(TimeSpan.FromTicks(ElapsedTicks).TotalSeconds);
                Http.Post(SetUrl, param, (html) =>
                {
                    action.Invoke(DorreTor.Module.JsonParser.Parse<ApiGame>(html));
                });
            }else
            {
                action.Invoke(null);
            }
        }

        private bool busy;
        public bool Busy
        {
            get { return busy; }
            set
            {
                busy = value;
                NotifyPropertyChanged("Busy");
            }
        }
        /// <summary>
        /// Adds each unit once the span reaches one of it, from days down to seconds. For example,
        /// 90 s gives 1分30秒, 60 s gives 1分0秒, 3661 s gives 1小时1分1秒, and anything under one second
        /// gives 0秒.
        /// </summary>
        public static string FormatTime(TimeSpan span)
        {
            String result = String.Empty;
            if (span.TotalDays >= 1)
            {
                // Days use TotalDays, which keeps any fraction, while hours, minutes and seconds
                // use the span's component values.
                result += span.TotalDays + "天";
            }
            if (span.TotalHours >= 1)
            {
                result += span.Hours + "小时";
            }
            if (span.TotalMinutes >= 1)
            {
                result += span.Minutes + "分";
            }
            if (span.TotalSeconds >= 1)
            {
                result += span.Seconds + "秒";
            }
            if (String.IsNullOrEmpty(result))
            {
                result = "0秒";
            }
            return result;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private DispatcherTimer mLongPressTimer;
        /// <summary>
        /// Requests the best score for this picture and type and shows it in TextRank; nothing is
        /// requested without a key, and a reply that parses to null leaves TextRank unchanged.
        /// </summary>
        private void HttpPuzzleScroe()
        {
            if (!string.IsNullOrEmpty(info.key))
            {
                string param = "client_id=YOUR_CLIENT_ID";
                param += "&image_id=" + Uri.EscapeDataString(info.key);
                param += "&play_type=" + (int)info.type;

                Http.Post(GetUrl, param, (html) =>
                {
                    var item = DorreTor.Module.JsonParser.Parse<ApiGame>(html);
                    if (item != null)
                    {
                        String text = String.Empty;
                        if (!string.IsNullOrEmpty(item.nickname))
                        {
                            text += String.Format("最棒玩家：{0}\n", item.nickname);
                        }
                        if (!string.IsNullOrEmpty(item.best_step))
                        {
                            text += String.Format("使用步数：{0}步\n", item.best_step);
                        }
                        if (!string.IsNullOrEmpty(item.best_time))
                        {
                            text += String.Format("最短时间：{0}秒", item.best_time);
                        }
                        // With no record field present, the text invites the player to set the
                        // first record.
                        if (String.IsNullOrEmpty(text))
                        {
                            text = "最好成绩\n请你来完成！";
                        }
                        else
                        {
                            text = "最好成绩\n" + text;
                        }
                        TextRank.Text = text;
                    }
                });
            }
        }
        public void PlaySound(Sound.SoundType type)
        {
            mSound.Play(type);
        }

        #region IPuzzleRoot 成员

        /// <summary>
        /// Whole panel size, read by the puzzle classes; the tile area size is PuzzleWidth and
        /// PuzzleHeight.
        /// </summary>
        double IPuzzleRoot.WindowWidth
        {
            get { return RootPanel.ActualWidth; }
        }

        double IPuzzleRoot.WindowHeight
        {
            get { return RootPanel.ActualHeight; }
        }

        #endregion
    }



}
