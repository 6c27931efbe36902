/*
 * Names four order actions matching the four ApiEndpoints path builders.
 */
namespace Get.Plugin.Loyalty.Briraria.Selnoren.Api
{
    public enum EndpointAction
    {
        CustomerBindings,
        PointsRecalculate,
        MarkAsClosed,
        Refunds
    }
}
