using System;
using System.Windows;

namespace Shell
{
    /// <summary>
    /// Carries the dragged criteria item in a drag's data: the item, the editor it belongs to and
    /// the drag's id in DragDropService.
    /// </summary>
    public static class DragDataSerializer
    {
        private static readonly string Format = typeof(DragDataPayload).FullName;

        public static void Write(DragDataPayload payload, DataObject dataObject) => dataObject.SetData(Format, payload);

        /// <summary>
        /// Data from any other drag gives null.
        /// </summary>
        public static DragDataPayload Read(IDataObject data) =>
            data.GetDataPresent(Format) ? data.GetData(Format) as DragDataPayload : null;

        public sealed class DragDataPayload
        {
            public Guid ItemId { get; set; }

            public Guid OwnerId { get; set; }

            public Guid DragId { get; set; }
        }
    }
}
