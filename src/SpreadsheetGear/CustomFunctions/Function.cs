using System;

namespace SpreadsheetGear.CustomFunctions
{
	/// <summary>
	/// Implement a user defined function by sub-classing the Function class.
	/// </summary>
	public abstract class Function
	{
		/// <summary>
		/// Set once in the constructor and never changed afterwards, so Name, ReturnType and
		/// Volatility stay fixed for the life of the instance.
		/// </summary>
		string name;
		ValueType returnType;
		Volatility volatility;

		/// <summary>
		/// Evaluate is called whenever the function is evaluted.
		/// </summary>
		/// <param name="arguments">
		/// Provides access to the function's arguments, and therefore serves as
		/// a sort of generalized C# method parameter definition.
		/// </param>
		/// <param name="result">
		/// Used to return the function's result.  The result's ValueTypeCategory must
		/// be compatitible with the ReturnType passed to the constructor.
		/// </param>
		public abstract void Evaluate(IArguments arguments, IValue result);

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">
		/// The function name.  The function name is not case sensistive and is
		/// converted to upper case.
		/// </param>
		/// <param name="volatility">
		/// The volatility of the function.
		/// </param>
		/// <param name="returnType">
		/// The type of value that will be returned.
		/// </param>
		protected Function(string name, Volatility volatility, ValueType returnType)
		{
			// Uses the current culture's upper-casing, so the stored name can differ by locale. A
			// null name throws here, before any field is set.
			this.name = name.ToUpper();
			this.volatility = volatility;
			this.returnType = returnType;
		}

		/// <summary>
		/// Returns the ValueType.
		/// </summary>
		public ValueType ReturnType
		{
			get { return returnType; }
		}

		/// <summary>
		/// Returns the Volatility.
		/// </summary>
		public Volatility Volatility
		{
			get { return volatility; }
		}

		/// <summary>
		/// Returns the Name of the function.  This will always be converted to
		/// upper case.
		/// </summary>
		public string Name
		{
			get { return name; }
		}
	}
}
