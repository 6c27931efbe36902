namespace Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Common;

/// <summary>
/// The service's loyalty calculation statistics for the order; the plugin reads none of it.
/// </summary>
public record LoyaltyCalcStats;
