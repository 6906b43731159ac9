using System;
using System.Reflection;

namespace PaGamO.Tests
{
	/// Sets a serialized (private) field, as Unity does from scene data.
	public static class Serialized
	{
		public static void Set(object target, string field, object value)
		{
			for (var type = target.GetType(); type != null; type = type.BaseType)
			{
				var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (info != null)
				{
					info.SetValue(target, value);
					return;
				}
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}
	}
}
