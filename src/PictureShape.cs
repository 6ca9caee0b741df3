/*
 * Tab-bar element of kind const_6 that owns an optional picture handle, which callers can set,
 * query and release.
 */
using System.Runtime.CompilerServices;

internal class PictureShape : TabBarElement
{
        private PictureHandle handle;

        [SpecialName]
        internal bool HasHandle() => Handle() != null;

        [SpecialName]
        internal PictureHandle Handle() => handle;

        [SpecialName]
        internal void SetHandle(PictureHandle value) { handle = value; }

        /// <summary>
        /// Releases at most once: the field is cleared after Release, so a second call does
        /// nothing.
        /// </summary>
        internal void ReleaseHandle()
        {
            if (handle != null)
            {
                handle.Release();
                handle = null;
            }
        }

        [SpecialName]
        internal override ElementKind GetElementKind() => ElementKind.const_6;
}
