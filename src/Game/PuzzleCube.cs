/*
 * Row-and-column rotation mode. A drag picks up the whole row or column under its start point and
 * slides it with the pointer. On release the line shifts one cell in the drag direction, and the
 * piece pushed off one end wraps to the other. ManipulationStarted resets the drag state,
 * ManipulationUpdated picks the axis once the drag passes a threshold and fills MoveQueue, and
 * ManipulationCompleted settles the queued pieces into cells. Each later call reads the fields set
 * by the earlier ones, so they must come in that order.
 */
using DorreTor.Module;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorreTor.Game
{
    class PuzzleCube : IPuzzle
    {
        /// <summary>
        /// 0 while no axis is chosen, 1 for a row drag and -1 for a column drag; it stays set until
        /// release.
        /// </summary>
        int moving = 0;
        /// <summary>
        /// Drag distance needed before an axis is chosen: a tenth of the smaller cell side, e.g. 10
        /// for 100-pixel cells.
        /// </summary>
        double unit = 100.0;
        System.Windows.Point point = new System.Windows.Point(0, 0);
        System.Windows.Point totalDrag = new System.Windows.Point(0, 0);
        /// <summary>
        /// The cell where the drag began, or -1 when it began outside the puzzle.
        /// </summary>
        int index = -1;
        /// <summary>
        /// Holds the pieces of the dragged line, filled once per drag when the axis is chosen.
        /// </summary>
        List<PuzzleItem> MoveQueue = new List<PuzzleItem>();

        public PuzzleCube(IPuzzleRoot parent)
            : base(parent)
        {
            this.PuzzleMode = PuzzleType.Cube;
            unit = Math.Min(Root.PuzzleWidth / Mode, Root.PuzzleHeight / Mode) / 10.0;
        }
        public override void ManipulationStarted(System.Windows.Point e)
        {
            // Recomputed for each drag, so a resized puzzle gets a matching threshold.
            unit = Math.Min(Root.PuzzleWidth / Mode, Root.PuzzleHeight / Mode) / 10.0;
            totalDrag.X = 0;
            totalDrag.Y = 0;
            point.X = e.X;
            point.Y = e.Y;
            moving = 0;
            index = CalculateIndex(e);
            MoveQueue.Clear();
        }

        public override void ManipulationCompleted(System.Windows.Point e)
        {
            int row = index / Mode;
            int col = index % Mode;
            int end = CalculateIndex(e);
            // A drag from a cell released outside the puzzle ends on its nearest edge cell, so the
            // line still moves the way it was dragged.
            if (end < 0 && index >= 0 && moving != 0)
            {
                double left = (Root.WindowWidth - Root.PuzzleWidth) / 2.0;
                double top = (Root.WindowHeight - Root.PuzzleHeight) / 2.0;
                end = CalculateIndex(new System.Windows.Point(
                    Math.Min(Math.Max(e.X, left + 1), left + Root.PuzzleWidth - 1),
                    Math.Min(Math.Max(e.Y, top + 1), top + Root.PuzzleHeight - 1)));
            }
            // The end cell is forced onto the dragged line. A column drag keeps the release row
            // but takes the start column, and a row drag takes the release column in the start
            // row. For column 2 the range runs from 2 to 14.
            int range_start = -1;
            int range_end = -1;
            if (moving < 0)
            {
                range_start = col;
                range_end = col + 12;
                end = (end / Mode) * Mode + col;
            }
            if (moving > 0)
            {
                range_start = row * Mode;
                range_end = (row + 1) * Mode - 1;
                end = end % Mode + row * Mode;
            }

            foreach (var o in MoveQueue)
            {
                if (moving > 0)
                {
                    // However far the drag went, the line shifts by one cell. Example: in row 1, a
                    // drag from 5 released on 7 gives offset 1, so pieces 4 to 7 go to 5 to 8, and
                    // 8, past range_end 7, wraps to 4 and is given Z index -1.
                    int offset = end - index; if (offset > 1) offset = 1; if (offset < -1) offset = -1;
                    int newIndex = o.Index + offset;
                    if (newIndex > range_end)
                    {
                        newIndex -= Mode;
                        o.CanvasZIndex(-1);
                    }
                    else if (newIndex < range_start)
                    {
                        newIndex += Mode;
                        o.CanvasZIndex(-1);
                    }
                    o.MoveWithAnim(newIndex);
                }
                else if (moving < 0)
                {
                    // A column shifts by one row, which is Mode indices. Example: from 6 dragged
                    // up to 2 the offset is -4, and the piece at 2 goes to -2, below range_start
                    // 2, so 16 is added and it lands on 14.
                    int offset = end - index; if (offset > Mode) offset = Mode; if (offset < -Mode) offset = -Mode;
                    int newIndex = o.Index + offset;
                    if (newIndex > range_end)
                    {
                        newIndex -= 16;
                        o.CanvasZIndex(-1);
                    }
                    else if (newIndex < range_start)
                    {
                        newIndex += 16;
                        o.CanvasZIndex(-1);
                    }
                    o.MoveWithAnim(newIndex);
                }
                else
                {
                    o.MoveWithAnim(o.Index);
                }
            }
            Root.PlaySound(Sound.SoundType.Move);
            Root.StartAnmi();
            // Releasing back on the start cell gives offset 0, so the pieces animate back into
            // their own cells and no step is counted. The sound and the animation still run.
            if (index != end)
            {
                Root.Step();
            }
            moving = 0;
        }

        public override void ManipulationUpdated(System.Windows.Point e)
        {
            // point holds the last position; totalDrag accumulates the total drag since the start.
            double offx = e.X - point.X;
            double offy = e.Y - point.Y;
            point.X = e.X;
            point.Y = e.Y;
            totalDrag.X += offx;
            totalDrag.Y += offy;

            // Nothing moves until the total drag exceeds unit. After that, each update moves the
            // queued pieces by the latest step along the chosen axis only.
            if (moving != 0 || Math.Max(Math.Abs(totalDrag.X), Math.Abs(totalDrag.Y)) > unit)
            {
                if (moving == 0)
                {
                    int range_start = -1;
                    int range_end = -1;
                    int range_step = -1;
                    // The larger total drag picks the axis, and equal totals count as a row move.
                    if (Math.Abs(totalDrag.X) < Math.Abs(totalDrag.Y))
                    {//col move
                        moving = -1;
                        range_start = index % Mode;
                        range_end = index % Mode + 12;
                        range_step = Mode;
                    }
                    else
                    {//row move
                        moving = 1;

                        range_start = (index / Mode) * Mode;
                        range_end = (index / Mode + 1) * Mode - 1;
                        range_step = 1;
                    }
                    for (int i = range_start; i <= range_end; i += range_step)
                    {
                        var p = Get(i);
                        if (p != null)
                        {
                            // Picked-up pieces get Z index 0, and pieces that wrap on release get
                            // -1.
                            p.CanvasZIndex(0);
                            MoveQueue.Add(p);
                        }
                    }
                }
                foreach (var p in MoveQueue)
                {
                    if (moving > 0)
                    {
                        p.MoveWithPosition(offx, 0);
                    }
                    else
                    {
                        p.MoveWithPosition(0, offy);
                    }
                }
            }
        }
    }
}
