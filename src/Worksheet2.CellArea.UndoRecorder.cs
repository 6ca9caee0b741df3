using System;
using System.Collections.Generic;

internal partial class Worksheet2
{
    internal partial class CellArea
    {
        /// <summary>
        /// Keeps the snapshots taken before changes, so that an undo can put them back.
        /// </summary>
        internal sealed class UndoRecorder
        {
            private readonly List<BorderCache.ConditionalFormat.ConditionalFormatCollection> conditionalFormats = new List<BorderCache.ConditionalFormat.ConditionalFormatCollection>();

            internal void Record(BorderCache.ConditionalFormat.ConditionalFormatCollection snapshot)
            {
                conditionalFormats.Add(snapshot);
            }
        }
    }
}
