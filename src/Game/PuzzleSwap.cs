/*
 * Swap mode: tapping a tile selects it, tapping it again clears the selection, and tapping another
 * tile while one is selected swaps the two with an animation and counts one step.
 */
using System;
using System.Linq;
using System.Windows;

namespace DorreTor.Game
{
    public class PuzzleSwap : IPuzzle
    {
        public PuzzleSwap(IPuzzleRoot parent) : base(parent) 
        {
            this.PuzzleMode = PuzzleType.Swap;
        }
        public override void ManipulationCompleted(Point e)
        {
            Root.PlaySound(Sound.SoundType.Press);
            PuzzleItem tapped = Get(CalculateIndex(e));
            if (tapped != null)
            {
                PuzzleItem selected = null;
                // One pass drops every tile to z-index 0 and finds the selected tile.
                foreach (PuzzleItem n in Root.Puzzles)
                {
                    n.CanvasZIndex(0);
                    if (n.IsSelected)
                    {
                        selected = n;
                    }
                }
                if (tapped == selected)
                {
                    tapped.IsSelected = false;
                }
                else
                {
                    if (selected != null)
                    {
                        // Both swapping tiles are raised to z-index 1 so they draw above the rest
                        // while they cross.
                        selected.CanvasZIndex(1);
                        tapped.CanvasZIndex(1);
                        // The selected tile's slot is saved first because MoveWithAnim overwrites Index.
                        int tempIndex = selected.Index;
                        selected.MoveWithAnim(tapped.Index);
                        tapped.MoveWithAnim(tempIndex);
                        selected.IsSelected = false;
                        // The swap only shows once the page's storyboard starts, and Step adds one
                        // move to the page's count.
                        Root.StartAnmi();
                        Root.Step();
                    }
                    else
                    {
                        tapped.IsSelected = true;
                    }
                }
            }
        }
    }
}
