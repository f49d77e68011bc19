/*
 * Declares a COM-visible dispatch interface with three transfer notifications under fixed dispatch
 * IDs, plus delegate types with matching signatures.
 */
using System.Runtime.InteropServices;

namespace CoreEngine.Scan
{
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
     Guid("B950274B-DD03-40e1-92F0-834FEF527FA1")]
    public interface IComEvents
    {
        /// <summary>
        /// Late-bound COM clients call these members by dispatch ID, so the numbers must stay
        /// stable.
        /// </summary>
        [DispId(1)]
        void BeforeTransfer(int obj);

        [DispId(2)]
        void PostTransfer(string obj1, string obj2, int obj3);

        [DispId(3)]
        void PostAllTransfers(string[] obj1, string obj2);
    }

    public delegate void BeforeTransferEventHandler(int obj);

    public delegate void PostAllTransfersEventHandler(string[] obj, string obj2);

    public delegate void PostTransferEventHandler(string obj1, string obj2, int obj3);
}
