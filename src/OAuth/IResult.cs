using System.Drawing.Imaging;
using System.Runtime.Serialization.Json;
using System.Windows;

namespace DorreTor.OAuth
{
	/// <summary>
	/// 認証結果のインターフェース
	/// </summary>
	public interface IResult
	{
		/// <summary>
		/// 認証成功かどうか
		/// </summary>
		/// <returns></returns>
		bool isSucceeded();
		/// <summary>
		/// トークンが期限切れかどうか
		/// </summary>
		/// <returns></returns>
		bool isTokenExpire();
		/// <summary>
		/// 結果内容
		/// </summary>
		/// <returns></returns>
		string message();
	}
}
