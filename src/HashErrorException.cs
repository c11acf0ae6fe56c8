/*
 * Exception for a failed hash comparison; as a UserException, it stops a transfer step without
 * retry.
 */
using System;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.DTS.Common {
	/// <summary>
	/// Hashの比較でエラーとなった場合に発生させる。
	/// </summary>
	public class HashErrorException : UserException {
		public HashErrorException(String inMessage) : base(inMessage) { }
	}
}
