/*
 * Two payment kinds; with no explicit values, Wallet is 0 and Loyalty is 1.
 */
namespace Get.Front.TalreRex.Data.Dto.Enums
{
    public enum TypePayment
    {
        Wallet,
        Loyalty
    }
}
