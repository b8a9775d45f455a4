/*
 * Declares a puzzle root's contract (animation start and stepping, item list, puzzle and window
 * sizes, sound) and a descriptor that pairs a puzzle type with a string key.
 */
using System.Collections.Generic;

namespace DorreTor.Game
{
	/// <summary>
	/// パズルのルート要素が実装するインターフェース。
	/// </summary>
	public interface IPuzzleRoot
	{
		void StartAnmi();
		void Step();

		IList<PuzzleItem> Puzzles { get; }
		double PuzzleWidth { get; }
		double PuzzleHeight { get; }
		double WindowWidth { get; }
		double WindowHeight { get; }

		void PlaySound(Sound.SoundType type);
	}

	/// <summary>
	/// スライドパズルの情報を保持する構造体。
	/// </summary>
	public struct PuzzleInfo
	{
		public PuzzleType type;
		public string key;
	}

	/// <summary>
	/// スライドパズルの種別を表す列挙体。
	/// </summary>
	public enum PuzzleType
	{
		/// <summary>
		/// Numbering starts at 1, so a default PuzzleInfo holds type 0, which matches no named
		/// member.
		/// </summary>
		Swap = 1,
		Cube = 2,
		Block = 3,
	}
}
