/*
 * Represents one tile of a square picture puzzle: a small Canvas that shows one cell of the full
 * image, with a black outline and a red outline used as the selection mark. Number is the tile's
 * home cell and is set only in the constructor, while Index is the cell it occupies now; the tile
 * is solved when they match. Cell positions come from IPuzzle.Mode, with the x cell taken from
 * index % mode and the y cell from index / mode. MoveWithAnim only sets the targets of AnimX and
 * AnimY, so a caller must put those animations in a storyboard and begin it before the tile moves,
 * while Move and MoveWithPosition set the position at once.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows;

namespace DorreTor.Game
{
    public class PuzzleItem
    {
        public int Number { get; private set; }
        public int Index { get; private set; }
        /// <summary>
        /// Size of the whole picture area; it starts at 640 x 480 and Reset replaces it with any
        /// positive size passed in, so with mode 4 the cells start at 160 x 120.
        /// </summary>
        public double ScreenWidth;
        public double ScreenHeight;
        public double UnitWidth;   //屏幕宽除以拼图模式
        public double UnitHeight;  //屏幕高除以拼图模式
        /// <summary>
        /// Read from IPuzzle.Mode here and again in the constructor; a later change to IPuzzle.Mode
        /// does not reach a tile that already exists.
        /// </summary>
        private int mode = IPuzzle.Mode;
        /// <summary>
        /// 拼图子项目
        /// </summary>
        /// <param name="i">拼图编号</param>
        public PuzzleItem(int i)
        {
            mode = IPuzzle.Mode;
            Number = i; //拼图编号
            Index = i;  //拼图索引
            ScreenWidth = 640;
            ScreenHeight = 480;
            UnitWidth = ScreenWidth / mode;
            UnitHeight = ScreenHeight / mode;
            // For example, with mode 4 and i = 5, row is 1 and column is 1, so with 160 x 120
            // cells the tile's canvas sits at (160, 120).
            int row = i % mode;
            int column = i / mode;
            Image = new System.Windows.Controls.Image();
            Image.Width = ScreenWidth;
            Image.Height = ScreenHeight;
            Image.Stretch = System.Windows.Media.Stretch.Uniform;
            // The full-size image is shifted left and up by the cell's offset so its cell lands at
            // the tile canvas's origin, and the clip, given in the image's own coordinates, keeps
            // only that cell; for tile 5 above the image sits at (-160, -120) and the clip is
            // (160, 120, 160, 120).
            Image.SetValue(Canvas.LeftProperty, -row * UnitWidth);
            Image.SetValue(Canvas.TopProperty, -column * UnitHeight);
            RectangleGeometry rect = new RectangleGeometry();
            rect.Rect = new Rect(row * UnitWidth, column * UnitHeight, UnitWidth, UnitHeight);
            Image.Clip = rect;
            this.BackBorder = new System.Windows.Controls.Border();
            this.BackBorder.Width = UnitWidth;
            this.BackBorder.Height = UnitHeight;
            this.BackBorder.BorderBrush = new SolidColorBrush(Colors.Black);
            this.BackBorder.BorderThickness = new Thickness(1);
            Border = new System.Windows.Controls.Border();
            Border.Width = UnitWidth;
            Border.Height = UnitHeight;
            Border.BorderBrush = new SolidColorBrush(Colors.Red);
            Border.BorderThickness = new Thickness(1);
            // Hidden at first; its visibility is the only state behind IsSelected.
            Border.Visibility = System.Windows.Visibility.Collapsed;
            Canvas = new Canvas();
            Canvas.Width = UnitWidth;
            Canvas.Height = UnitHeight;
            Canvas.SetValue(Canvas.LeftProperty,row * UnitWidth);
            Canvas.SetValue(Canvas.TopProperty, column * UnitHeight);
            Canvas.Children.Add(Image);
            Canvas.Children.Add(BackBorder);
            // The red Border is added last, so the selection outline draws above both the image
            // and the black outline.
            Canvas.Children.Add(Border);
            // Tag points back to this item, so code that holds only the Canvas can reach the tile.
            Canvas.Tag = this;
            // Both animations get a duration and a target here but no To value until MoveWithAnim
            // sets one; they drive Canvas.Left and Canvas.Top of the tile's canvas.
            Duration duration = new Duration(TimeSpan.FromMilliseconds(200));
            AnimX = new DoubleAnimation();
            AnimX.Duration = duration;
            AnimY = new DoubleAnimation();
            AnimY.Duration = duration;
            Storyboard.SetTarget(AnimX, Canvas);
            Storyboard.SetTargetProperty(AnimX, new PropertyPath(Canvas.LeftProperty));
            Storyboard.SetTarget(AnimY, Canvas);
            Storyboard.SetTargetProperty(AnimY, new PropertyPath(Canvas.TopProperty));
        }

        /// <summary>
        /// Rescales the tile for a new picture area: recomputes the cell size, re-cuts the image
        /// for cell Number and re-places the canvas at cell Index. Sizes of zero or less are
        /// ignored, leaving the earlier layout as it was.
        /// </summary>
        public void Reset(double ScreenWidth, double ScreenHeight)
        {
            if (ScreenWidth > 0 && ScreenHeight > 0)
            {
                this.ScreenWidth = ScreenWidth;
                this.ScreenHeight = ScreenHeight;
                UnitWidth = ScreenWidth / mode;
                UnitHeight = ScreenHeight / mode;
                int row = Number % mode;
                int column = Number / mode;
                Image.Width = ScreenWidth;
                Image.Height = ScreenHeight;
                Image.SetValue(Canvas.LeftProperty, -row * UnitWidth);
                Image.SetValue(Canvas.TopProperty, -column * UnitHeight);
                RectangleGeometry rect = new RectangleGeometry();
                rect.Rect = new Rect(row * UnitWidth, column * UnitHeight, UnitWidth, UnitHeight);
                Image.Clip = rect;
                Border.Width = UnitWidth;
                Border.Height = UnitHeight;
                BackBorder.Width = UnitWidth;
                BackBorder.Height = UnitHeight;
                Canvas.Width = UnitWidth;
                Canvas.Height = UnitHeight;
                // The picture piece follows Number, but the tile stays in the slot it is in now.
                Canvas.SetValue(Canvas.LeftProperty, (Index % mode) * UnitWidth);
                Canvas.SetValue(Canvas.TopProperty, (Index / mode) * UnitHeight);
                // Also points the animation targets at the new pixel position of Index, so the
                // next storyboard run does not pull the tile back to coordinates from the old
                // size.
                MoveWithAnim(Index);
            }
        }

        //拼图子项的容器
        public Canvas Canvas { get; private set; }
        public Border Border { get; private set; }
        public Border BackBorder { get; set; }
        //用来显示拼图的Image
        public Image Image { get; private set; }
        //x形式动画
        public DoubleAnimation AnimX { get; private set; }
        //y形式动画
        public DoubleAnimation AnimY { get; private set; }

        /// <summary>
        /// True shows the red Border and false collapses it.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return Border.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                Border.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Panel.ZIndex on the tile's canvas decides which tile draws on top where tiles overlap.
        /// </summary>
        public void CanvasZIndex(int z)
        {
            Canvas.SetValue(Panel.ZIndexProperty, z);
        }

        /// <summary>
        /// 移动到指定索引,但是需要动画联动
        /// </summary>
        /// <param name="i">索引</param>
        public void MoveWithAnim(int i)
        {
            // Index changes at once; the tile only moves when the storyboard holding AnimX and
            // AnimY begins. For example, i = 6 with mode 4 and 160 x 120 cells gives targets (320,
            // 120).
            this.Index = i;
            int row = i % mode;
            int column = i / mode;
            this.AnimX.To = row * UnitWidth;
            this.AnimY.To = column * UnitHeight;
        }
        /// <summary>
        /// Sets pixel targets directly and leaves Index unchanged.
        /// </summary>
        public void MoveWithAnim(double x, double y)
        {
            this.AnimX.To = x;
            this.AnimY.To = y;
        }
        //移动到指定索引，但是直接移动，不用动画
        public void Move(int i)
        {
            // Places the tile without animation; AnimX and AnimY keep their earlier targets.
            this.Index = i;
            int row = i % mode;
            int column = i / mode;
            Canvas.SetValue(Canvas.LeftProperty, row * UnitWidth);
            Canvas.SetValue(Canvas.TopProperty, column * UnitHeight);

        }
        /// <summary>
        /// Shifts the tile by x and y pixels with wrap-around: before the offset is added, a
        /// position more than half a cell past either edge moves by one full width or height. For
        /// example, with width 640 and 160-wide cells, a Left of 600 is above 560, becomes -40, and
        /// then x is added. An offset of exactly zero skips that axis, wrap check included.
        /// </summary>
        public void MoveWithPosition(double x, double y)
        {
            if (x != 0)
            {
                double p = (double)Canvas.GetValue(Canvas.LeftProperty);
                if (p > ScreenWidth - this.UnitWidth / 2)
                    p -= ScreenWidth;
                if (p < 0 - this.UnitWidth / 2)
                    p += ScreenWidth;
                Canvas.SetValue(Canvas.LeftProperty, p + x);
            }
            if (y != 0)
            {
                double p = (double)Canvas.GetValue(Canvas.TopProperty);
                if (p > ScreenHeight - this.UnitHeight / 2)
                    p -= ScreenHeight;
                if (p < 0 - this.UnitHeight / 2)
                    p += ScreenHeight;
                Canvas.SetValue(Canvas.TopProperty, p + y);

            }
        }
        /// <summary>
        /// 判断拼图是否成功
        /// </summary>
        public bool IsSucceed
        {
            // PuzzlePage counts tiles where this is true for its progress figure and its win
            // check.
            get { return this.Index == this.Number; }
        }
    }
}
