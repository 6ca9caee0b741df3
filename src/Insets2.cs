/*
 * Mutable value type holding four integer edge offsets, left, top, right and bottom, each read and
 * written through its own pair of getter and setter methods.
 */
using System.Runtime.CompilerServices;

internal struct Insets2
{
        private int left;
        private int top;
        private int right;
        private int bottom;
        /// <summary>
        /// A default-constructed value, so all four edges are zero and IsEmpty returns true for it.
        /// </summary>
        internal static readonly Insets2 Empty = new Insets2();

        [SpecialName]
        internal int Bottom() => bottom;

        [SpecialName]
        internal void SetBottom(int value) { bottom = value; }

        [SpecialName]
        internal bool IsEmpty() => (((left == 0) && (top == 0)) && (right == 0)) && (bottom == 0);

        [SpecialName]
        internal int Left() => left;

        [SpecialName]
        internal void SetLeft(int value) { left = value; }

        [SpecialName]
        internal int Right() => right;

        [SpecialName]
        internal void SetRight(int value) { right = value; }

        [SpecialName]
        internal int Top() => top;

        [SpecialName]
        internal void SetTop(int value) { top = value; }
}
