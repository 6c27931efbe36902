// Stand-in for the maker's kiosk-operations component: how a kiosk identifies a guest.
namespace Get.Component.KioskExternalOperations.Enums
{
    public enum IdentifierType
    {
        Phone,
        Card
    }
}
