/*
 * Maps each label data type to its renderer. A label is built by instantiating the renderer
 * registered for the data object's exact runtime type, with a new renderer created on every call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CoreEngine.Print.Barcode {
    public class BarcodeBitmapCreator
    {
        public static Dictionary<Type, Type> Dependencies { get; private set; }
        static BarcodeBitmapCreator() {
            Dependencies = new Dictionary<Type, Type>();
            Dependencies.Add(typeof(BarcodeInfo), typeof(BarcodeBitmap));
            Dependencies.Add(typeof(PalletBarcodeInfo), typeof(PalletBarcodeBitmap));
            Dependencies.Add(typeof(ExtendedBarcodeInfo), typeof(ExtendedBarcodeBitmap));
            Dependencies.Add(typeof(BarcodeRouteInfo), typeof(BarcodeRouteBitmap));
        }

        public static Bitmap CreateBarcodeBitmap(BarcodeInfoBase barcodeInfo) {
            // The lookup uses the exact type, so BarcodeRouteInfo gets its own renderer even
            // though it derives from BarcodeInfo. An unregistered type such as GeneralBarcodeInfo
            // throws KeyNotFoundException.
            var creator = Activator.CreateInstance(Dependencies[barcodeInfo.GetType()]) as BarcodeBitmapAstract;
            return creator.Create(barcodeInfo);
        }
    }
}
