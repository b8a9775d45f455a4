/*
 * Each kind of registry change has its own bit, so the flags combine by OR; for example, Key |
 * Value is 5.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace RegistryUtils
{
	[Flags]
	public enum RegChangeNotifyFilter
	{
		Key = 1,
		Attribute = 2,
		Value = 4,
		Security = 8
	}
}
