/*
 * Holds the result of a product list request: either a product list with Success true, or an error
 * message with Products left null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Renratix
{
	public class IAPProductListReceivedEventArgs : EventArgs
	{
		public IAPProductListReceivedEventArgs( string error )
		{
			Success = false;
			Error = error;
		}

		public IAPProductListReceivedEventArgs( List<IAPProduct> products )
		{
			Success = true;
			Products = products;
		}

		public bool Success { get; private set; }
		public List<IAPProduct> Products { get; private set; }
		public string Error { get; private set; }
	}
}
