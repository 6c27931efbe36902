// Stand-in for the POS front host's plug-in API (Resto.Front.Api): cash registers, cheque tasks and
// their results, printing, and the cheque task processor. The processor's cheque hooks come in two
// contracts: LEGACY_CHEQUE_CONTRACT (Legacy/ build) gives the older BeforeDoCheckAction form.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Data.Device
{
    public interface ICashRegisterInfo
    {
        int Number { get; }
        string FriendlyName { get; }
    }

    public sealed class CashRegisterChequeExtensions
    {
    }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
        public Guid OrderId { get; internal set; }
        public int OrderNumber { get; internal set; }
        public bool IsRefund { get; internal set; }
        public DateTime OperationTime { get; internal set; }
        public string TableNumberLocalized { get; internal set; }
    }

    public class Ffd11CorrectionTask : ChequeTask
    {
    }
}

namespace Resto.Front.Api.Data.Device.Results
{
    public class PostResult
    {
    }

    public class CashRegisterResult : PostResult
    {
        public string SerialNumber { get; internal set; }
        public string FnSerialNumber { get; internal set; }
        public int? SaleNumber { get; internal set; }
        public int? DocumentNumber { get; internal set; }
        public string DocumentSign { get; internal set; }
    }
}

namespace Resto.Front.Api.Data.Print
{
    public interface IPrinterQueueRef
    {
    }

    /// <summary>A printable document, built from its markup.</summary>
    public sealed class Document
    {
        private Document(XElement markup)
        {
            Markup = markup;
        }

        internal XElement Markup { get; }

        public static implicit operator Document(XElement markup) => new Document(markup);
    }
}

namespace Resto.Front.Api.Devices
{
#if LEGACY_CHEQUE_CONTRACT
    public sealed class BeforeDoCheckActionResult
    {
        public List<Document> AfterCheque { get; set; }
    }
#else
    public sealed class BeforeDoChequeActionResult
    {
    }
#endif

    public interface IChequeTaskProcessor
    {
#if LEGACY_CHEQUE_CONTRACT
        BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);
        void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager);
#else
        BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);
        void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager);
        BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, ICashRegisterInfo device, IViewManager viewManager);
        void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager);
#endif
    }
}
