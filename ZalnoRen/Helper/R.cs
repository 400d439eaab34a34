using System;
using Android.Content;

namespace ZalnoRen.Helper
{
	/// <summary>
	/// Global helper class to avoid context handling all over the place. Uses android application context
	/// for getting resource strings and lookups.
	/// </summary>
	public static class R
	{
		/// <summary>
		/// An id with no matching string resource makes the Android lookup throw.
		/// </summary>
		public static String GetString(int id) {
			var context = Android.App.Application.Context;
			return context.GetString(id);
		}
	}    
}
