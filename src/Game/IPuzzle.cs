/*
 * Base for the 4 by 4 puzzle modes. The static Create picks a subclass by PuzzleType, and every
 * mode reads Root for the puzzle size, the window size and the piece list. Cells are numbered row
 * by row, so index = column + row * Mode. The helpers turn an index into an offset inside the
 * puzzle, or a window point back into an index. Subclasses override the three empty manipulation
 * hooks, which receive pointer positions in window coordinates, and use Get to find the piece now
 * in a cell.
 */
using DorreTor.Module;
using System;
using System.Linq;

namespace DorreTor.Game
{
    public class IPuzzle
    {
        public const int Mode = 4;
        protected IPuzzleRoot Root;

        /// <summary>
        /// Returns null for any PuzzleType without a case here, so callers must check the result.
        /// </summary>
        public static IPuzzle Create(IPuzzleRoot root, PuzzleType type)
        {
            switch (type)
            {
                case PuzzleType.Swap:
                    return new PuzzleSwap(root);
                case PuzzleType.Block:
                    return new PuzzleBlock(root);
                case PuzzleType.Cube:
                    return new PuzzleCube(root);
            }
            return null;
        }

        public PuzzleType PuzzleMode
        {
            get;
            protected set;
        }
        public bool BlockMode = false;
        public IPuzzle(IPuzzleRoot root)
        {
            this.Root = root;
        }

        /// <summary>
        /// Example with a 400-wide, 400-high puzzle: index 6 is column 2, so X is 2 * 100 = 200,
        /// and CalculatePosY gives row 1, so Y is 100.
        /// </summary>
        public double CalculatePosX(int index)
        {
            return (index % Mode) * (Root.PuzzleWidth / Mode);
        }
        public double CalculatePosY(int index)
        {
            return (index / Mode) * (Root.PuzzleHeight / Mode);
        }

        /// <summary>
        /// The puzzle is taken to be centred in the window, and the point must lie strictly inside
        /// it on both axes, else the result is -1. Example: window 600 wide and puzzle 400 give
        /// left = 100, and X = 250 gives px = 1.5, which is column 1.
        /// </summary>
        public int CalculateIndex(System.Windows.Point pos)
        {
            double left = (Root.WindowWidth - Root.PuzzleWidth) / 2.0;
            double top = (Root.WindowHeight - Root.PuzzleHeight) / 2.0;
            double px = -1;
            double py = -1;
            if (pos.X > left && pos.X < left + Root.PuzzleWidth)
            {
                px = (pos.X - left) / (Root.PuzzleWidth / Mode);
            }
            if (pos.Y > top && pos.Y < top + Root.PuzzleHeight)
            {
                py = (pos.Y - top) / (Root.PuzzleHeight / Mode);
            }
            if (px >= 0 && py >= 0)
            {
                return (int)px + ((int)py) * Mode;
            }
            return -1;
        }

        /// <summary>
        /// Finds a piece by its current Index, not by its place in the list, and gives null when no
        /// piece has that index.
        /// </summary>
        public PuzzleItem Get(int index)
        {
            return Root.Puzzles.FirstOrDefault(o => o.Index == index);
        }

        public virtual void ManipulationStarted(System.Windows.Point e)
        {

        }
        public virtual void ManipulationCompleted(System.Windows.Point e)
        {

        }

        public virtual void ManipulationUpdated(System.Windows.Point e)
        {

        }
    }
}
