using System;

namespace Shell
{
    /// <summary>
    /// One place a dragged criteria row can land: the row (or empty group) it is relative to, where,
    /// whether a move or a copy is allowed there, and where its marker lies in the coordinates of the
    /// group that laid the zones out (its top, the insets from the left and right edges, its nesting
    /// depth and, for the dragged row's own zone, its height).
    /// </summary>
    public sealed class DropTargetInfo
    {
        private readonly Guid id;
        private readonly DropPosition position;
        private readonly bool canMove;
        private readonly bool canCopy;
        private readonly double top;
        private readonly int depth;
        private readonly double left;
        private readonly double right;
        private readonly double height;

        public DropTargetInfo(Guid id, DropPosition position, bool canMove, bool canCopy, double top, int depth, double left, double right, double height)
        {
            this.id = id;
            this.position = position;
            this.canMove = canMove;
            this.canCopy = canCopy;
            this.top = top;
            this.depth = depth;
            this.left = left;
            this.right = right;
            this.height = height;
        }

        public Guid GetId() => id;

        public DropPosition GetPosition() => position;

        public bool CanMove() => canMove;

        public bool CanCopy() => canCopy;

        public double GetTop() => top;

        public int GetDepth() => depth;

        public double GetLeft() => left;

        public double GetRight() => right;

        public double GetHeight() => height;
    }
}
