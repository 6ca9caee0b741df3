using System;
using System.IO;

namespace SpreadsheetGear.IO.Packaging
{
	/// <summary>
	/// One part of a package.
	/// </summary>
	public interface IPackagePart
	{
		string ContentType { get; }

		Uri Uri { get; }

		void CreateExternalRelationship(string target, string relationshipType, string id);

		IPackagePart CreateRelatedPart(string path, string relationshipType, string ns, string id);

		void CreateRelationship(Uri targetUri, string relationshipType, string id);

		/// <summary>
		/// Opens the part for writing; FinishCreatingStream completes it.
		/// </summary>
		Stream CreateStream();

		void FinishCreatingStream();

		string GetExternalTarget(string id);

		IPackageRelationship GetRelationship(string id);

		IPackageRelationship GetRelationshipByType(string relationshipType);

		Stream GetStreamReader();
	}
}
