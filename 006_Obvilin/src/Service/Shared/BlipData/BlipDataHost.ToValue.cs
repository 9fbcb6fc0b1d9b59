using System;

namespace Obvilin.Service.Shared.BlipData
{
    public partial class BlipDataHost
    {
        public partial class BlipDataHostProp<T>
        {
            /// <summary>
            /// Turns a hosted value into its message form: scalars by their type, shapes through
            /// the shape type resolved in the constructor.
            /// </summary>
            private BlipDataPropValueModel ToValue(T value)
            {
                switch (value)
                {
                    case null when _shapeType != null:
                        return new BlipDataPropValueShapeModel(_shapeType.ShapeName, null);
                    case IBlipDataShape shape:
                        return _shapeType.Snapshot(shape);
                }

                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                object boxed = value;
                if (type == typeof(bool))
                    return new BlipDataPropValueBoolModel((bool?)boxed);
                if (type == typeof(byte[]))
                    return new BlipDataPropValueBytesModel((byte[])boxed);
                if (type == typeof(DateTime))
                    return new BlipDataPropValueDateTimeUTCModel((DateTime?)boxed);
                if (type == typeof(Guid))
                    return new BlipDataPropValueGuidModel((Guid?)boxed);
                if (type == typeof(long))
                    return new BlipDataPropValueLongModel((long?)boxed);
                if (type == typeof(string))
                    return new BlipDataPropValueStringModel((string)boxed);
                throw new ArgumentException($"Hosted values of type {typeof(T)} are not supported");
            }
        }
    }
}
