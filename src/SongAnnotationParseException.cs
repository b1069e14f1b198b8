/*
 * Exception for song annotation parse errors that prefixes a fixed header line.
 */
using System;
using UnityEngine;

public class SongAnnotationParseException : Exception
{
	public SongAnnotationParseException(string message)
		: base(string.Concat("Error when parsing song annotations.\n", message))
	{
	}
}
