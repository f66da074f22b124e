using System;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Members shared by persistent readers and writers.
	/// </summary>
	public interface IPersistBase : IDisposable
	{
		/// <summary>Starts reading or writing; <c>false</c> when the stream does not match the signature.</summary>
		bool Start(object mainObject, string signature);

		/// <summary>Opens the element given by its name.</summary>
		bool OpenElement(string name);

		/// <summary>Closes the element opened last.</summary>
		void CloseElement();

		/// <summary>The options of the reader or writer.</summary>
		PersistableStyle Style { get; }

		/// <summary>Which properties are saved or read.</summary>
		SerializationType SerializationType { get; }
	}
}
