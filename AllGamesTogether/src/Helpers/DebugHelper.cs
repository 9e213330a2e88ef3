/*
 * Builds exceptions whose message appends the caller's file, member and line, filled in by
 * caller-info attributes, and passes each one to Log before returning it.
 */
using System;
using System.Runtime.CompilerServices;

namespace AllGames_Together.Helpers
{
	static class DebugHelper
	{
		internal static Exception CreateException(string message = "", Exception innerException = null, [CallerFilePath] string file = "", [CallerMemberName]  string member = "", [CallerLineNumber] int line = 0)
		{
			var result = new Exception($"{message}\nFile:{file}\nMember: {member}\nLine: {line}", innerException);

			Log("Exception occured: " + result);

			return result;
		}


		internal static void Log(object message)
		{
		}
	}
}
