/*
 * Currency kinds as an enumeration; None is its only member.
 */
using UnityEngine;
using Renratix;
using Renratix.Util;

public enum CurrencyType
{
	None
}
