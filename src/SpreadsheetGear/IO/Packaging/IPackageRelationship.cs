using System;

namespace SpreadsheetGear.IO.Packaging
{
	/// <summary>
	/// A relationship from a package or part to a target.
	/// </summary>
	public interface IPackageRelationship
	{
		string RelationshipType { get; }

		Uri TargetUri { get; }

		string GetExternalTarget();
	}
}
