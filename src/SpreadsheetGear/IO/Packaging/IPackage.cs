using System;

namespace SpreadsheetGear.IO.Packaging
{
	/// <summary>
	/// An open package (zip container of parts, with relationships).
	/// </summary>
	public interface IPackage : IDisposable
	{
		void Close();

		IPackagePart CreatePart(Uri partUri, string contentType);

		Uri CreatePartUri(Uri partUri);

		void CreateRelationship(Uri targetUri, string relationshipType, string id);

		IPackagePart GetPart(Uri partUri);

		IPackageRelationship GetRelationshipByType(string type);

		Uri GetRelativeUri(Uri sourcePartUri, Uri targetPartUri);

		Uri ResolvePartUri(Uri sourcePartUri, Uri targetUri);
	}
}
