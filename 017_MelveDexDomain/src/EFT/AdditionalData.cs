/*
 * Holds one string key and value pair attached to requests, starting both at empty, with a
 * single-line and an indented multi-line text form.
 */
using System;

namespace MelveDex.Domain.EFT
{
	public class AdditionalData
	{
		public String Key { get; set; }
		public String Value { get; set; }

		public AdditionalData () 
		{
			this.Key = String.Empty;
			this.Value = String.Empty;
		}

		public override string ToString ()
		{
			return $"[AdditionalData: Key={this.Key},Value={this.Value}]";
		}

		public string PrettyPrint()
		{
			return $"[AdditionalData: \n   Key={this.Key},\n   Value={this.Value}]";
		}
	}
}
