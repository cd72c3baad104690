namespace Galdetix.Helpers {
	using System;

	/// <summary>
	/// 標註此標註的欄位或屬性是一個 .Net Unmanaged 函式的標記。
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class UnmanagedDllAttribute : Attribute {
		/// <summary>
		/// 該函式名稱。
		/// </summary>
		/// <remarks>
		/// 如果沒有特別指定，預設使用標註在的欄位或屬性的名稱。
		/// </remarks>
		public String EntryPoint;

		/// <summary>
		/// 初始化此特性。
		/// </summary>
		public UnmanagedDllAttribute() {
			// Empty means the loader uses the name of the marked field.
			this.EntryPoint = string.Empty;
		}
	}
}
