/*
 * Plain data holders for the label renderers. Shared fields sit in BarcodeInfoBase and
 * GeneralBarcodeInfo, and each concrete class is the key BarcodeBitmapCreator uses to choose a
 * layout.
 */
using System.Drawing.Drawing2D;

namespace CoreEngine.Print.Barcode {
    public abstract  class BarcodeInfoBase {
        public string BarcodeNumber { get; set; }
        public string Address { get; set; }
        public string Name { get; set; }
    }

    public class  GeneralBarcodeInfo: BarcodeInfoBase {
        public bool IsSelfTaking { get; set; }
        public string PalleteNumber { get; set; }
        public string Number { get; set; }
    }

    public class BarcodeInfo : GeneralBarcodeInfo
    {
        
        public string Date { get; set; }
        public string Phone { get; set; }
    }

    public class PalletBarcodeInfo : GeneralBarcodeInfo {
        
    }

    public class ExtendedBarcodeInfo : GeneralBarcodeInfo {
        /// <summary>
        /// ExtendedBarcodeBitmap.Create may rewrite DeliveryDate on this object into a two-line
        /// form.
        /// </summary>
        public string DateOfPrint { get; set; }
        public int TryNumber { get; set; }
        public string Phone { get; set; }
        public string Wishes { get; set; }
        public string ReceiverType { get; set; }
        public string DeliveryDate { get; set; }
        public string NumberOfStop { get; set; }
    }

    /// <summary>
    /// Adds no members to BarcodeInfo; being a distinct type is what makes BarcodeBitmapCreator
    /// choose the route layout for it.
    /// </summary>
    public class BarcodeRouteInfo : BarcodeInfo{
        
    }
}
