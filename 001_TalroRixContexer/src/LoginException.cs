/*
 * Login failure that appends its code to the message and keeps it.
 */
using System;

namespace TalroRix.Contexer;

internal class LoginException : Exception
{
	internal string errorCode;

	public LoginException(string message, string code): base(message + " コード:" + code)
	{
		errorCode = code;
	}
}
