// Stand-in for the maker's kiosk-operations component: the models shared by all kiosk operation kinds, with the
// constructors and members the plug-ins use.
using System;

namespace Get.Component.KioskExternalOperations.Models.Common
{
    /// <summary>A message for the kiosk to show with a response.</summary>
    public class Message
    {
    }
}

namespace Get.Component.KioskExternalOperations.Models.Common.DTOs
{
    public class AdditionalInfo
    {
        public Guid OrderId { get; set; }
    }
}

namespace Get.Component.KioskExternalOperations.Models.Common.Requests
{
    public class GetImageRequest
    {
    }

    public class SelectOffersRequest
    {
    }
}

namespace Get.Component.KioskExternalOperations.Models.Common.Responses
{
    public class GetImageResponse
    {
    }

    public class SelectOffersResponse
    {
    }
}
