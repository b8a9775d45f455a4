/*
 * Sliding-tile mode. The first piece of Root.Puzzles acts as the blank, and all piece borders are
 * hidden when the mode is built. On release, a tap on a cell in the blank's row or column slides
 * the pieces between them one step toward the blank. The blank then moves to the tapped cell, and
 * a sound, the animation and one Root.Step follow.
 */
using System;
using System.Windows;

namespace DorreTor.Game
{
    public class PuzzleBlock : IPuzzle
    {
        public PuzzleBlock(IPuzzleRoot parent)
            : base(parent)
        {
            this.PuzzleMode = PuzzleType.Block;
            this.BlockMode = true;
            foreach (var p in this.Root.Puzzles)
            {
                p.Border.Opacity = 0;
            }
            blank = this.Root.Puzzles[0];
        }

        PuzzleItem blank;
        public override void ManipulationCompleted(Point e)
        {
            int end = CalculateIndex(e);

            var target = Get(CalculateIndex(e));
            if (target != null)
            {
                int start = blank.Index;
                // A tap on the blank itself does nothing.
                if (start != end)
                {
                    // off is the direction, +1 or -1, and a column move turns it into +4 or -4.
                    // Example: blank at 1 and tap at 9 (same column) give off = 4, so the pieces
                    // at 5 and 9 move to 1 and 5, and the blank goes to 9.
                    int off = Math.Abs(end - start) / (end - start);
                    // A tap off the blank's row and column moves nothing and plays no sound.
                    if (end / Mode == start / Mode || end % Mode == start % Mode)
                    {
                        if(end % Mode == start % Mode)
                        {
                            off *= Mode;
                        }
                        for (int i = start + off; i != end + off; i += off)
                        {
                            foreach (var p in this.Root.Puzzles)
                            {
                                if (p.Index == i) {
                                    p.MoveWithAnim(i - off);
                                }
                            }
                        }
                        blank.MoveWithAnim(end);
                        Root.PlaySound(Sound.SoundType.Move);
                        Root.StartAnmi();
                        Root.Step();
                    }
                }
            }
        }
    }
}
