/*
 * Serializable pair of an event name and its token string.
 */
using System;
using UnityEngine;

[Serializable]
public struct AdjustToken
{
	public string eventName;
	public string token;
}
