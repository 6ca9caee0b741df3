using System;
using System.Collections.Generic;

internal sealed class VbaProject
{
    /// <summary>
    /// The VBA project storage of a BIFF8 workbook (_VBA_PROJECT_CUR), kept as it was read so that
    /// it is written back unchanged: its streams with their bytes and its storages with what they
    /// hold.
    /// </summary>
    internal sealed class VbaStorage
    {
        private readonly string name;

        /// <summary>
        /// The bytes of a stream; null for a storage.
        /// </summary>
        private readonly byte[] data;

        private readonly List<VbaStorage> children;

        private VbaStorage(string name, byte[] data, List<VbaStorage> children)
        {
            this.name = name;
            this.data = data;
            this.children = children;
        }

        /// <summary>
        /// Reads the storage called name in the root storage of file, or returns null when the file
        /// has none.
        /// </summary>
        internal static VbaStorage Read(CompoundFileReader file, string name)
        {
            int id = file.FindStorage(name, 0);
            if (id < 0)
                return null;
            return ReadStorage(file, id);
        }

        private static VbaStorage ReadStorage(CompoundFileReader file, int storage)
        {
            List<VbaStorage> children = new List<VbaStorage>();
            foreach (int id in file.GetChildren(storage))
            {
                string childName = file.GetEntryName(id);
                if (file.IsStorage(id))
                {
                    children.Add(ReadStorage(file, id));
                    continue;
                }
                CompoundStorage stream = file.OpenStream(childName, storage);
                if (stream == null)
                    continue;
                byte[] bytes = new byte[stream.Length];
                int offset = 0;
                while (offset < bytes.Length)
                {
                    int count = stream.Read(bytes, offset, bytes.Length - offset);
                    if (count <= 0)
                        break;
                    offset += count;
                }
                children.Add(new VbaStorage(childName, bytes, null));
            }
            return new VbaStorage(file.GetEntryName(storage), null, children);
        }

        /// <summary>
        /// Writes the streams and storages of this storage into storage.
        /// </summary>
        internal void method_0(CompoundStorage storage)
        {
            for (int i = 0; i < children.Count; i++)
            {
                VbaStorage child = children[i];
                if (child.data != null)
                {
                    CompoundStorage stream = storage.CreateStream(child.name);
                    stream.Write(child.data, 0, child.data.Length);
                }
                else
                {
                    child.method_0(storage.CreateStorage(child.name));
                }
            }
        }
    }
}
