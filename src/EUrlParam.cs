/*
 * Three URL parameter kinds, numbered 0 to 2 in declaration order.
 */
using UnityEngine;

using OPS.Obfuscator.Attribute;

public enum EUrlParam
{
	e_UP_Hex = 0,
	e_UP_Dec,
	e_UP_Str,
};
