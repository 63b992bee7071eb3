/*
 * Four difficulty levels, Easy through Master, valued zero to three.
 */
using UnityEngine;

public enum Difficulty
{
	Easy,
	Medium,
	Hard,
	Master
}
