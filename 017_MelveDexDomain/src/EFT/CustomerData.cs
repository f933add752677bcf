/*
 * Keeps a customer's email and phone as strings that start empty, with a one-line and an indented
 * multi-line text form.
 */
using System;
namespace MelveDex.Domain.EFT
{
	public class CustomerData
	{
		public String Email {get; set;}
		public String Phone {get; set;}

		public CustomerData()
		{
			this.Email = String.Empty;
			this.Phone = String.Empty;
		}
		
		public override string ToString ()
		{
			return $"[CustomerData: Email={Email}; Phone={Phone}]";
		}

		public string PrettyPrint()
		{
			return $"[CustomerData: \n   Email={Email}; \n   Phone={Phone}]";
		}
	}
}
