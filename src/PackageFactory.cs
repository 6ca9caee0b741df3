/*
 * Implements an Open XML package over a zip archive. PackageFactory.OpenPackage returns a
 * ZipPackage that either writes a new archive (FileMode.Create) or reads an existing one.
 * Relationships are kept in RelationshipCollection dictionaries: the package's own collection sits
 * at index 0, and each part gets its own collection on first use. Content types are kept in
 * ContentTypes, split into extension defaults and per-part overrides. When reading, the package
 * .rels and [Content_Types].xml are parsed at construction and part .rels files on demand; when
 * writing, everything is gathered in memory and serialized by Close, which must follow all part
 * writes. Most operations lock the caller's stream, so the package and its parts share one lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using SpreadsheetGear.Extensions;
using SpreadsheetGear.IO.Packaging;

internal class PackageFactory : SpreadsheetGear.Extensions.Factory
{
	internal PackageFactory()
	{
	}

	internal override IPackage OpenPackage(Stream stream, FileMode fileMode, FileAccess fileAccess, CalculationSettings locale)
	{
		return new PackageFactory.ZipPackage(stream, fileMode, fileAccess, locale);
	}

	/// <summary>
	/// Returns the text after the last '.', so "/xl/workbook.xml" gives "xml"; a name with no dot
	/// gives null, which GetContentType treats as having no default.
	/// </summary>
	internal static string GetExtension(string path)
	{
		int index = path.LastIndexOf('.');
		if (index >= 0)
		{
			return path.Substring(index + 1);
		}
		return null;
	}

	internal class ZipPackage : IDisposable, IPackage
	{
		/// <summary>
		/// A ZipWriter in Create mode and a ZipReader otherwise; Close and Dispose set it to null.
		/// </summary>
		private ZipContainer zip;

		/// <summary>
		/// The caller's stream, used both as the zip data and as the lock object for the
		/// synchronized members here and in ZipPart.
		/// </summary>
		private System.IO.Stream stream;

		private FileMode fileMode;

		/// <summary>
		/// Index 0 holds the package-level collection, added first by the constructor;
		/// ZipPart.GetRelationships appends part collections so that Close can save every one of
		/// them.
		/// </summary>
		private List<PackageFactory.ZipPackage.RelationshipCollection> relationshipCollections;

		private PackageFactory.ZipPackage.ContentTypes contentTypes;

		private CalculationSettings settings;

		internal ZipPackage(System.IO.Stream stream, FileMode fileMode, FileAccess fileAccess, CalculationSettings settings)
		{
			this.stream = stream;
			this.fileMode = fileMode;
			this.relationshipCollections = new List<PackageFactory.ZipPackage.RelationshipCollection>(4);
			this.relationshipCollections.Add(new PackageFactory.ZipPackage.RelationshipCollection(this, null));
			this.contentTypes = new PackageFactory.ZipPackage.ContentTypes(this);
			this.settings = settings;
			// Reading parses the package relationships and content types at once, so an archive
			// without _rels/.rels or [Content_Types].xml fails here with IOException.
			lock (stream)
			{
				if (fileMode == FileMode.Create)
				{
					this.zip = new ZipWriter(stream);
				}
				else
				{
					this.zip = new ZipReader(stream);
					this.relationshipCollections[0].LoadRelationships();
					this.contentTypes.LoadContentTypes();
				}
			}
		}

		/// <summary>
		/// In Create mode this order is required: saving relationship collections creates .rels
		/// parts whose content types must be registered before [Content_Types].xml is written, and
		/// Finish writes the central directory after every entry. Other modes only drop the
		/// references.
		/// </summary>
		public void Close()
		{
			if (this.fileMode == FileMode.Create)
			{
				lock (this.stream)
				{
					for (int i = 0; i < this.relationshipCollections.Count; i++)
					{
						this.relationshipCollections[i].SaveRelationships();
					}
					this.contentTypes.SaveContentTypes();
					((ZipWriter)this.zip).Finish();
				}
			}
			this.zip = null;
			this.stream = null;
		}

		/// <summary>
		/// Registers the content type as an extension default or a part override (see
		/// AddContentType) and returns a part handle; no zip entry exists until CreateStream is
		/// called.
		/// </summary>
		public IPackagePart CreatePart(Uri partUri, string contentType)
		{
			lock (this.stream)
			{
				this.contentTypes.AddContentType(partUri, contentType);
				return new PackageFactory.ZipPackage.ZipPart(this, partUri);
			}
		}

		/// <summary>
		/// Adds to the package-level collection; a duplicate id makes Dictionary.Add throw
		/// ArgumentException.
		/// </summary>
		public void CreateRelationship(Uri targetUri, string relationshipType, string id)
		{
			lock (this.stream)
			{
				this.relationshipCollections[0].AddRelationship(targetUri, relationshipType, id);
			}
		}

		/// <summary>
		/// Does nothing after Close, which has already cleared zip. In Create mode, disposing
		/// without Close still lets ZipWriter.Dispose write the central directory, but
		/// relationships and content types are never saved.
		/// </summary>
		public void Dispose()
		{
			if (this.zip != null)
			{
				lock (this.stream)
				{
					this.zip.Dispose();
					this.zip = null;
					this.stream = null;
				}
			}
		}

		/// <summary>
		/// Returns the first package-level relationship of that type in the dictionary's
		/// enumeration order, or null.
		/// </summary>
		public IPackageRelationship GetRelationshipByType(string type)
		{
			lock (this.stream)
			{
				return this.relationshipCollections[0].FindByType(type);
			}
		}

		/// <summary>
		/// Builds the target path relative to the source part's folder. Leading slashes are
		/// dropped, the shared prefix up to its last common '/' is removed, and one "../" is
		/// prepended for each folder left in the source after that prefix. Example: source
		/// "/xl/worksheets/sheet1.xml" and target "/xl/media/image1.png" share "xl/", leaving one
		/// '/' in "worksheets/sheet1.xml", so the result is "../media/image1.png".
		/// </summary>
		public Uri GetRelativeUri(Uri sourcePartUri, Uri targetPartUri)
		{
			string source = sourcePartUri.OriginalString;
			if (source[0] == '/')
			{
				source = source.Substring(1);
			}
			string target = targetPartUri.OriginalString;
			int start = (target[0] == '/') ? 1 : 0;
			StringBuilder stringBuilder = new StringBuilder(target, start, target.Length - start, target.Length - start);
			int common = 0;
			int length = Math.Min(source.Length, stringBuilder.Length);
			for (int i = 0; i < length; i++)
			{
				char c = source[i];
				if (c != stringBuilder[i])
				{
					break;
				}
				// Only a whole folder segment counts as shared, so "xl/workbook" against
				// "xl/worksheets" leaves common at 3.
				if (c == '/')
				{
					common = i + 1;
				}
			}
			stringBuilder.Remove(0, common);
			for (int j = common; j < source.Length; j++)
			{
				if (source[j] == '/')
				{
					stringBuilder.Insert(0, "../");
				}
			}
			return new Uri(stringBuilder.ToString(), UriKind.RelativeOrAbsolute);
		}

		/// <summary>
		/// Roots a part name by prefixing '/' when it is missing, so "xl/styles.xml" becomes
		/// "/xl/styles.xml"; URIs that already start with '/' are returned as given.
		/// </summary>
		public Uri CreatePartUri(Uri partUri)
		{
			string originalString = partUri.OriginalString;
			Uri result = partUri;
			if (!originalString.StartsWith("/"))
			{
				result = new Uri("/" + originalString, UriKind.RelativeOrAbsolute);
			}
			return result;
		}

		/// <summary>
		/// Resolves relativePath against the folder of basePath. i starts just past the last '/' in
		/// basePath; each leading "./" is skipped and each leading "../" moves i back one folder.
		/// Example: base "/xl/worksheets/sheet1.xml" with "../media/image1.png" gives i=15, then
		/// i=4 after the "../", producing "/xl/media/image1.png".
		/// </summary>
		internal string ResolveRelativePath(string basePath, string relativePath)
		{
			// Empty and rooted paths need no resolution and are returned unchanged.
			if (relativePath.Length == 0 || relativePath[0] == '/')
			{
				return relativePath;
			}
			int i;
			for (i = basePath.Length; i > 0; i--)
			{
				char c = basePath[i - 1];
				if (c == '/')
				{
					break;
				}
			}
			int j = 0;
			// Once i reaches 0 there is no folder left to climb, so any remaining "../" stays in
			// the result literally; a basePath with no '/' returns relativePath unchanged.
			while (i != 0)
			{
				if (j + 1 >= relativePath.Length || relativePath[j] != '.')
				{
					break;
				}
				if (relativePath[j + 1] != '/')
				{
					if (relativePath[j + 1] != '.')
					{
						break;
					}
					if (j + 2 >= relativePath.Length || relativePath[j + 2] != '/')
					{
						break;
					}
					// Moves i back past the previous '/', so basePath.Substring(0, i) ends one
					// folder higher.
					while ((i -= 1) > 0 && basePath[i - 1] != '/')
					{
					}
					j += 3;
				}
				else
				{
					j += 2;
				}
			}
			return basePath.Substring(0, i) + relativePath.Substring(j);
		}

		internal string ResolvePartRelativePath(PackageFactory.ZipPackage.ZipPart part, string relativePath)
		{
			return this.ResolveRelativePath(part.GetUri().OriginalString, relativePath);
		}

		public Uri ResolvePartUri(Uri sourcePartUri, Uri targetUri)
		{
			return new Uri(this.ResolveRelativePath(sourcePartUri.OriginalString, targetUri.OriginalString), UriKind.RelativeOrAbsolute);
		}

		/// <summary>
		/// Creates a new handle without checking the archive; a missing entry only shows when
		/// GetStreamReader throws. Each handle loads its own relationship collection on first use.
		/// </summary>
		public IPackagePart GetPart(Uri partUri)
		{
			return new PackageFactory.ZipPackage.ZipPart(this, partUri);
		}

		private static void ThrowInvalidPackage()
		{
			throw new IOException("Not a valid Open XML Package.");
		}

		/// <summary>
		/// Keyed by relationship Id. owner is null for the package-level collection and the owning
		/// part otherwise, which decides where the .rels file lives and how relative targets are
		/// resolved.
		/// </summary>
		internal class RelationshipCollection : Dictionary<string, PackageFactory.ZipPackage.PackageRelationship>
		{
			private PackageFactory.ZipPackage package;

			private PackageFactory.ZipPackage.ZipPart owner;

			internal RelationshipCollection(PackageFactory.ZipPackage package, PackageFactory.ZipPackage.ZipPart owner)
			{
				this.package = package;
				this.owner = owner;
			}

			internal PackageFactory.ZipPackage.PackageRelationship AddRelationship(Uri targetUri, string relationshipType, string id)
			{
				return this.AddRelationshipByTarget(targetUri.OriginalString, relationshipType, id);
			}

			internal PackageFactory.ZipPackage.PackageRelationship AddRelationshipByTarget(string target, string relationshipType, string id)
			{
				PackageFactory.ZipPackage.PackageRelationship relationship = new PackageFactory.ZipPackage.PackageRelationship(this);
				relationship.target = target;
				relationship.relationshipType = relationshipType;
				relationship.id = id;
				base.Add(id, relationship);
				return relationship;
			}

			/// <summary>
			/// The package collection uses "_rels/.rels"; a part's collection uses
			/// ZipPart.GetRelsPath, for example "/xl/_rels/workbook.xml.rels".
			/// </summary>
			internal string GetRelsPartName()
			{
				if (this.owner == null)
				{
					return "_rels/.rels";
				}
				return this.owner.GetRelsPath();
			}

			/// <summary>
			/// Parses the .rels entry and calls ReadRelationshipElement for each child of a
			/// Relationships root in the package relationships namespace. A missing entry throws
			/// IOException, so reading the relationships of a part that has no .rels file fails.
			/// </summary>
			internal void LoadRelationships()
			{
				PackageFactory.ZipPackage.RelationshipCollection.RelationshipsReader relationshipsReader = new PackageFactory.ZipPackage.RelationshipCollection.RelationshipsReader();
				relationshipsReader.relationships = this;
				ZipContainer.ZipEntry entry = this.package.zip.FindEntry(relationshipsReader.relationships.GetRelsPartName());
				if (entry == null)
				{
					PackageFactory.ZipPackage.ThrowInvalidPackage();
				}
				relationshipsReader.reader = new XmlReaderWrapper(entry.OpenRead(), NameScope.CreateXmlReaderSettings(), this.package.settings);
				relationshipsReader.reader.MoveToRootElement();
				relationshipsReader.reader.ReadRootElement("Relationships", NameScope.PackageRelationshipsNamespace, new ReaderCallback(relationshipsReader.ReadRelationshipElement));
			}

			/// <summary>
			/// Writes through CreatePart so the .rels part's content type gets registered (the
			/// first .rels adds the "rels" default), then writes one Relationship element per
			/// entry. The stream is closed before FinishCreatingStream, the same order
			/// SaveContentTypes uses.
			/// </summary>
			internal void SaveRelationships()
			{
				string path = this.GetRelsPartName();
				IPackagePart part = this.package.CreatePart(new Uri(path, UriKind.RelativeOrAbsolute), "application/vnd.openxmlformats-package.relationships+xml");
				System.IO.Stream stream = part.CreateStream();
				XmlWriter xmlWriter = XmlWriter.Create(stream);
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteStartElement("Relationships", NameScope.PackageRelationshipsNamespace);
				foreach (PackageFactory.ZipPackage.PackageRelationship relationship in this.Values)
				{
					relationship.WriteTo(xmlWriter);
				}
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndDocument();
				xmlWriter.Flush();
				stream.Close();
				part.FinishCreatingStream();
			}

			/// <summary>
			/// Returns null when the id is absent instead of throwing.
			/// </summary>
			internal PackageFactory.ZipPackage.PackageRelationship FindById(string id)
			{
				PackageFactory.ZipPackage.PackageRelationship result;
				base.TryGetValue(id, out result);
				return result;
			}

			internal PackageFactory.ZipPackage.PackageRelationship FindByType(string relationshipType)
			{
				foreach (PackageFactory.ZipPackage.PackageRelationship relationship in base.Values)
				{
					if (relationship.relationshipType == relationshipType)
					{
						return relationship;
					}
				}
				return null;
			}

			internal PackageFactory.ZipPackage GetPackage()
			{
				return this.package;
			}

			internal PackageFactory.ZipPackage.ZipPart GetOwner()
			{
				return this.owner;
			}

			private sealed class RelationshipsReader
			{
				public XmlReaderWrapper reader;

				public PackageFactory.ZipPackage.RelationshipCollection relationships;

				public RelationshipsReader()
				{
				}

				/// <summary>
				/// Every child of Relationships must be a Relationship element that carries Id,
				/// Type and Target. Anything else throws IOException, and a repeated Id makes
				/// Dictionary.Add throw ArgumentException.
				/// </summary>
				internal void ReadRelationshipElement()
				{
					if (this.reader.GetLocalName() == "Relationship")
					{
						PackageFactory.ZipPackage.RelationshipCollection.RelationshipAttributeReader attributeReader = new PackageFactory.ZipPackage.RelationshipCollection.RelationshipAttributeReader();
						attributeReader.parent = this;
						attributeReader.relationship = new PackageFactory.ZipPackage.PackageRelationship(this.relationships);
						this.reader.ReadAttributes(new ReaderCallback(attributeReader.ReadAttribute));
						if (attributeReader.relationship.Resolve())
						{
							this.relationships.Add(attributeReader.relationship.id, attributeReader.relationship);
						}
						else
						{
							PackageFactory.ZipPackage.ThrowInvalidPackage();
						}
					}
					else
					{
						PackageFactory.ZipPackage.ThrowInvalidPackage();
					}
				}
			}

			private sealed class RelationshipAttributeReader
			{
				public PackageFactory.ZipPackage.PackageRelationship relationship;

				public PackageFactory.ZipPackage.RelationshipCollection.RelationshipsReader parent;

				public RelationshipAttributeReader()
				{
				}

				/// <summary>
				/// Copies Id, Type and Target as read and skips unknown attributes. A TargetMode of
				/// "Internal" keeps the default, "External" sets it, and any other value throws
				/// IOException.
				/// </summary>
				internal void ReadAttribute()
				{
					string text = this.parent.reader.GetLocalName();
					if (!(text == "Id"))
					{
						if (!(text == "Type"))
						{
							if (!(text == "Target"))
							{
								if (!(text == "TargetMode"))
								{
									this.parent.reader.SkipAttribute();
								}
								else
								{
									text = this.parent.reader.ReadString();
									if (!(text == "Internal"))
									{
										if (text == "External")
										{
											this.relationship.targetMode = PackageFactory.ZipPackage.PackageRelationship.TargetMode.External;
										}
										else
										{
											PackageFactory.ZipPackage.ThrowInvalidPackage();
										}
									}
								}
							}
							else
							{
								this.relationship.target = this.parent.reader.ReadString();
							}
						}
						else
						{
							this.relationship.relationshipType = this.parent.reader.ReadString();
						}
					}
					else
					{
						this.relationship.id = this.parent.reader.ReadString();
					}
				}
			}
		}

		internal class PackageRelationship : IPackageRelationship
		{
			internal string id;

			internal string relationshipType;

			/// <summary>
			/// When reading, Resolve makes the internal targets of part relationships absolute.
			/// When writing, part targets stay relative to the part, as GetRelativeUri produced
			/// them.
			/// </summary>
			internal string target;

			internal PackageFactory.ZipPackage.PackageRelationship.TargetMode targetMode;

			private PackageFactory.ZipPackage.RelationshipCollection collection;

			internal PackageRelationship(PackageFactory.ZipPackage.RelationshipCollection collection)
			{
				this.collection = collection;
			}

			/// <summary>
			/// A leading '/' on an internal target is dropped, so the package-level target
			/// "/xl/workbook.xml" is written as "xl/workbook.xml". TargetMode is written only for
			/// external targets, leaving Internal as the implied default.
			/// </summary>
			internal void WriteTo(XmlWriter writer)
			{
				writer.WriteStartElement("Relationship");
				writer.WriteAttributeString("Id", this.id);
				writer.WriteAttributeString("Type", this.relationshipType);
				string value = this.target;
				if (this.targetMode == PackageFactory.ZipPackage.PackageRelationship.TargetMode.Internal && value[0] == '/')
				{
					value = value.Substring(1);
				}
				writer.WriteAttributeString("Target", value);
				if (this.targetMode != PackageFactory.ZipPackage.PackageRelationship.TargetMode.Internal)
				{
					writer.WriteAttributeString("TargetMode", "External");
				}
				writer.WriteEndElement();
			}

			/// <summary>
			/// Returns false when Id, Type or Target is missing. In a part's collection, an
			/// internal target that does not start with '/' is resolved against the owning part:
			/// owner "/xl/workbook.xml" and "worksheets/sheet1.xml" become
			/// "/xl/worksheets/sheet1.xml". Package-level targets stay as read.
			/// </summary>
			internal bool Resolve()
			{
				if (this.id != null && this.relationshipType != null && this.target != null)
				{
					if (this.targetMode == PackageFactory.ZipPackage.PackageRelationship.TargetMode.Internal && this.target.Length != 0 && this.target[0] != '/' && this.collection.GetOwner() != null)
					{
						this.target = this.collection.GetPackage().ResolvePartRelativePath(this.collection.GetOwner(), this.target);
					}
					return true;
				}
				return false;
			}

			public Uri TargetUri
			{
				get
				{
					return new Uri(this.target, UriKind.RelativeOrAbsolute);
				}
			}

			public string RelationshipType
			{
				get
				{
					return this.relationshipType;
				}
			}

			/// <summary>
			/// Undoes the space encoding used for stored external targets.
			/// </summary>
			public string GetExternalTarget()
			{
				return TextAndByteHelpers.DecodeSpaces(this.target);
			}

			internal enum TargetMode
			{
				Internal,
				External
			}
		}

		/// <summary>
		/// The list itself holds Override entries keyed by full part name; defaults holds Default
		/// entries keyed by extension.
		/// </summary>
		internal class ContentTypes : List<PackageFactory.ZipPackage.ContentTypeEntry>
		{
			private PackageFactory.ZipPackage package;

			private List<PackageFactory.ZipPackage.ContentTypeEntry> defaults;

			/// <summary>
			/// Adds nothing when a lookup already yields the same type, so repeated parts collapse
			/// into one entry. Only application/xml for an "xml" extension and the relationships
			/// type for "rels" become extension defaults; every other type becomes an override for
			/// the full part name. Example: "/xl/workbook.xml" with application/xml adds the xml
			/// Default once.
			/// </summary>
			internal void AddContentType(Uri partUri, string contentType)
			{
				string partName = partUri.OriginalString;
				if (this.GetContentType(partName) != contentType)
				{
					string extension = PackageFactory.GetExtension(partName);
					bool useDefault = false;
					if (!(contentType == "application/xml"))
					{
						if (contentType == "application/vnd.openxmlformats-package.relationships+xml" && extension == "rels")
						{
							useDefault = true;
						}
					}
					else if (extension == "xml")
					{
						useDefault = true;
					}
					if (useDefault)
					{
						this.defaults.Add(new PackageFactory.ZipPackage.ContentTypeEntry(extension, contentType));
					}
					else
					{
						base.Add(new PackageFactory.ZipPackage.ContentTypeEntry(partName, contentType));
					}
				}
			}

			internal ContentTypes(PackageFactory.ZipPackage package)
			{
				this.package = package;
				this.defaults = new List<PackageFactory.ZipPackage.ContentTypeEntry>();
			}

			/// <summary>
			/// Reads [Content_Types].xml and sends each child of the Types root to
			/// ReadTypesElement; a missing entry throws IOException.
			/// </summary>
			internal void LoadContentTypes()
			{
				PackageFactory.ZipPackage.ContentTypes.ContentTypesReader contentTypesReader = new PackageFactory.ZipPackage.ContentTypes.ContentTypesReader();
				contentTypesReader.contentTypes = this;
				ZipContainer.ZipEntry entry = this.package.zip.FindEntry("[Content_Types].xml");
				if (entry == null)
				{
					PackageFactory.ZipPackage.ThrowInvalidPackage();
				}
				contentTypesReader.reader = new XmlReaderWrapper(entry.OpenRead(), NameScope.CreateXmlReaderSettings(), this.package.settings);
				contentTypesReader.reader.MoveToRootElement();
				contentTypesReader.reader.ReadRootElement("Types", NameScope.ContentTypesNamespace, new ReaderCallback(contentTypesReader.ReadTypesElement));
			}

			/// <summary>
			/// Creates a ZipPart directly rather than through CreatePart, so [Content_Types].xml is
			/// not listed in itself. The two-pass loop writes defaults as Default/Extension
			/// elements first, then overrides as Override/PartName elements.
			/// </summary>
			internal void SaveContentTypes()
			{
				string path = "[Content_Types].xml";
				IPackagePart part = new PackageFactory.ZipPackage.ZipPart(this.package, new Uri(path, UriKind.RelativeOrAbsolute));
				System.IO.Stream stream = part.CreateStream();
				XmlWriter xmlWriter = XmlWriter.Create(stream);
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteStartElement("Types", NameScope.ContentTypesNamespace);
				string localName = "Default";
				string keyAttributeName = "Extension";
				List<PackageFactory.ZipPackage.ContentTypeEntry> list = this.defaults;
				for (int i = 0; i < 2; i++)
				{
					foreach (PackageFactory.ZipPackage.ContentTypeEntry entry in list)
					{
						xmlWriter.WriteStartElement(localName);
						xmlWriter.WriteAttributeString(keyAttributeName, entry.GetName());
						xmlWriter.WriteAttributeString("ContentType", entry.GetContentType());
						xmlWriter.WriteEndElement();
					}
					localName = "Override";
					keyAttributeName = "PartName";
					list = this;
				}
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndDocument();
				xmlWriter.Flush();
				stream.Close();
				part.FinishCreatingStream();
			}

			/// <summary>
			/// Checks overrides by exact name first, then defaults by the name's extension. Returns
			/// null when neither matches or the name has no '.'. Example: "/xl/workbook.xml" with
			/// no override falls through to the "xml" default.
			/// </summary>
			internal string GetContentType(string name)
			{
				List<PackageFactory.ZipPackage.ContentTypeEntry> list = this;
				while (true)
				{
					for (int i = 0; i < list.Count; i++)
					{
						PackageFactory.ZipPackage.ContentTypeEntry entry = list[i];
						if (entry.Matches(name))
						{
							return entry.GetContentType();
						}
					}
					// The search ends after the defaults pass, so the loop runs at most twice.
					if (list != this)
					{
						return null;
					}
					name = PackageFactory.GetExtension(name);
					if (name == null)
					{
						return null;
					}
					list = this.defaults;
				}
			}

			internal PackageFactory.ZipPackage GetPackage()
			{
				return this.package;
			}

			private sealed class ContentTypesReader
			{
				public XmlReaderWrapper reader;

				public PackageFactory.ZipPackage.ContentTypes contentTypes;

				public ContentTypesReader()
				{
				}

				/// <summary>
				/// Accepts only Override and Default children. SkipElement moves past any content,
				/// and an entry missing its key or ContentType throws IOException before it is
				/// added to the matching list.
				/// </summary>
				internal void ReadTypesElement()
				{
					PackageFactory.ZipPackage.ContentTypes.ContentTypeAttributeReader attributeReader = new PackageFactory.ZipPackage.ContentTypes.ContentTypeAttributeReader();
					attributeReader.parent = this;
					attributeReader.key = null;
					attributeReader.contentType = null;
					bool isDefault = false;
					string elementName = this.reader.GetLocalName();
					if (!(elementName == "Override"))
					{
						if (!(elementName == "Default"))
						{
							PackageFactory.ZipPackage.ThrowInvalidPackage();
						}
						else
						{
							isDefault = true;
							this.reader.ReadAttributes(new ReaderCallback(attributeReader.ReadDefaultAttribute));
						}
					}
					else
					{
						this.reader.ReadAttributes(new ReaderCallback(attributeReader.ReadOverrideAttribute));
					}
					this.reader.SkipElement();
					if (attributeReader.key == null || attributeReader.contentType == null)
					{
						PackageFactory.ZipPackage.ThrowInvalidPackage();
					}
					(isDefault ? this.contentTypes.defaults : this.contentTypes).Add(new PackageFactory.ZipPackage.ContentTypeEntry(attributeReader.key, attributeReader.contentType));
				}
			}

			private sealed class ContentTypeAttributeReader
			{
				public string key;

				public string contentType;

				public PackageFactory.ZipPackage.ContentTypes.ContentTypesReader parent;

				public ContentTypeAttributeReader()
				{
				}

				internal void ReadOverrideAttribute()
				{
					string attributeName = this.parent.reader.GetLocalName();
					if (!(attributeName == "PartName"))
					{
						if (!(attributeName == "ContentType"))
						{
							this.parent.reader.SkipAttribute();
						}
						else
						{
							this.contentType = this.parent.reader.ReadString();
						}
					}
					else
					{
						this.key = this.parent.reader.ReadString();
					}
				}

				internal void ReadDefaultAttribute()
				{
					string attributeName = this.parent.reader.GetLocalName();
					if (!(attributeName == "Extension"))
					{
						if (!(attributeName == "ContentType"))
						{
							this.parent.reader.SkipAttribute();
						}
						else
						{
							this.contentType = this.parent.reader.ReadString();
						}
					}
					else
					{
						this.key = this.parent.reader.ReadString();
					}
				}
			}
		}

		/// <summary>
		/// name is an extension for Default entries and a full part name for Override entries;
		/// Matches uses exact, case-sensitive equality.
		/// </summary>
		internal class ContentTypeEntry
		{
			private string name;

			private string contentType;

			internal ContentTypeEntry(string name, string contentType)
			{
				this.name = name;
				this.contentType = contentType;
			}

			internal bool AlwaysMatches()
			{
				return true;
			}

			internal bool Matches(string name)
			{
				return this.name == name;
			}

			internal string GetName()
			{
				return this.name;
			}

			internal string GetContentType()
			{
				return this.contentType;
			}
		}

		/// <summary>
		/// A handle for one part name. entry is set only between CreateStream and
		/// FinishCreatingStream, and relationships is loaded on first use.
		/// </summary>
		internal class ZipPart : IPackagePart
		{
			private ZipContainer.ZipEntry entry;

			private PackageFactory.ZipPackage package;

			private Uri uri;

			private PackageFactory.ZipPackage.RelationshipCollection relationships;

			internal ZipPart(PackageFactory.ZipPackage package, Uri uri)
			{
				this.package = package;
				this.uri = uri;
			}

			internal PackageFactory.ZipPackage GetPackage()
			{
				return this.package;
			}

			Uri IPackagePart.Uri
			{
				get
				{
					return this.uri;
				}
			}

			/// <summary>
			/// Stores the target relative to this part's folder, as computed by GetRelativeUri.
			/// </summary>
			void IPackagePart.CreateRelationship(Uri targetUri, string relationshipType, string id)
			{
				System.IO.Stream stream = this.package.stream;
				lock (stream)
				{
					Uri relativeUri = this.package.GetRelativeUri(this.GetUri(), targetUri);
					this.GetRelationships().AddRelationship(relativeUri, relationshipType, id);
				}
			}

			void IPackagePart.CreateExternalRelationship(string target, string relationshipType, string id)
			{
				// External targets are stored with each space as %20, up to the first NUL.
				target = TextAndByteHelpers.EncodeSpacesUpToNul(target);
				System.IO.Stream stream = this.package.stream;
				lock (stream)
				{
					this.GetRelationships().AddRelationshipByTarget(target, relationshipType, id).targetMode = PackageFactory.ZipPackage.PackageRelationship.TargetMode.External;
				}
			}

			/// <summary>
			/// Roots path with '/', records a relationship from this part using the relative form,
			/// then creates the part with the content type passed as ns. For example, from
			/// "/xl/workbook.xml", the path "xl/styles.xml" gives the target "styles.xml".
			/// </summary>
			public IPackagePart CreateRelatedPart(string path, string relationshipType, string ns, string id)
			{
				System.IO.Stream stream = this.package.stream;
				lock (stream)
				{
					Uri partUri = this.package.CreatePartUri(new Uri(path, UriKind.Relative));
					Uri relativeUri = this.package.GetRelativeUri(this.GetUri(), partUri);
					this.GetRelationships().AddRelationship(relativeUri, relationshipType, id);
					return this.package.CreatePart(partUri, ns);
				}
			}

			IPackageRelationship IPackagePart.GetRelationship(string id)
			{
				System.IO.Stream stream = this.package.stream;
				lock (stream)
				{
					return this.GetRelationships().FindById(id);
				}
			}

			/// <summary>
			/// Throws IOException when the id is unknown or the relationship is internal.
			/// </summary>
			string IPackagePart.GetExternalTarget(string id)
			{
				System.IO.Stream stream = this.package.stream;
				lock (stream)
				{
					PackageFactory.ZipPackage.PackageRelationship relationship = this.GetRelationships().FindById(id);
					if (relationship == null || relationship.targetMode != PackageFactory.ZipPackage.PackageRelationship.TargetMode.External)
					{
						PackageFactory.ZipPackage.ThrowInvalidPackage();
					}
					return TextAndByteHelpers.DecodeSpaces(relationship.target);
				}
			}

			/// <summary>
			/// Inserts "_rels/" before the last segment and appends ".rels", so "/xl/workbook.xml"
			/// becomes "/xl/_rels/workbook.xml.rels"; a name with no '/' gives "_rels/name.rels".
			/// </summary>
			internal string GetRelsPath()
			{
				string result = this.uri.OriginalString;
				int index = result.LastIndexOf('/');
				result = result.Substring(0, index + 1) + "_rels/" + result.Substring(index + 1, result.Length - (index + 1)) + ".rels";
				return result;
			}

			string IPackagePart.ContentType
			{
				get
				{
					return this.package.contentTypes.GetContentType(this.uri.OriginalString);
				}
			}

			IPackageRelationship IPackagePart.GetRelationshipByType(string relationshipType)
			{
				System.IO.Stream stream = this.package.stream;
				lock (stream)
				{
					return this.GetRelationships().FindByType(relationshipType);
				}
			}

			/// <summary>
			/// Looks up the entry by the part's name as given and throws IOException when it is
			/// absent.
			/// </summary>
			public System.IO.Stream GetStreamReader()
			{
				System.IO.Stream stream = this.package.stream;
				lock (stream)
				{
					ZipContainer.ZipEntry zipEntry = this.package.zip.FindEntry(this.uri.OriginalString);
					if (zipEntry == null)
					{
						PackageFactory.ZipPackage.ThrowInvalidPackage();
					}
					return zipEntry.OpenRead();
				}
			}

			/// <summary>
			/// Valid only in Create mode, where zip is a ZipWriter. The zip entry name drops the
			/// leading '/'. The caller must close the returned stream and then call
			/// FinishCreatingStream to complete this entry.
			/// </summary>
			System.IO.Stream IPackagePart.CreateStream()
			{
				System.IO.Stream stream = this.package.stream;
				lock (stream)
				{
					string text = this.uri.OriginalString;
					if (text[0] == '/')
					{
						text = text.Substring(1);
					}
					this.entry = ((ZipWriter)this.package.zip).AddEntry(text);
					return this.entry.OpenWrite();
				}
			}

			void IPackagePart.FinishCreatingStream()
			{
				System.IO.Stream stream = this.package.stream;
				lock (stream)
				{
					this.entry.FinishWriting();
					this.entry = null;
				}
			}

			/// <summary>
			/// Created once per ZipPart. In Open mode it reads the part's .rels file, which throws
			/// if that file is absent, and it is always appended to the package list so Close saves
			/// it in Create mode.
			/// </summary>
			internal PackageFactory.ZipPackage.RelationshipCollection GetRelationships()
			{
				if (this.relationships == null)
				{
					this.relationships = new PackageFactory.ZipPackage.RelationshipCollection(this.package, this);
					if (this.package.fileMode == FileMode.Open)
					{
						this.relationships.LoadRelationships();
					}
					this.package.relationshipCollections.Add(this.relationships);
				}
				return this.relationships;
			}

			internal Uri GetUri()
			{
				return this.uri;
			}

			private class PartStream : ChunkStream2
			{
				private PackageFactory.ZipPackage.ZipPart part;

				internal PartStream(PackageFactory.ZipPackage.ZipPart part)
				{
					this.part = part;
				}

				public override void Close()
				{
					string text = this.part.uri.OriginalString;
					if (text.Length != 0 && text[0] == '/')
					{
						text = text.Substring(1);
					}
					System.IO.Stream stream = this.part.package.stream;
					lock (stream)
					{
					}
					this.part = null;
				}
			}
		}
	}
}
