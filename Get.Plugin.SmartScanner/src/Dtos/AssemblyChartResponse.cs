/*
 * Wraps the list of prepared charts returned by a chart query.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Get.Plugin.SmartScanner.Dtos
{
    public class AssemblyChartResponse
    {
        public List<PreparedChart> PreparedCharts { get; set; }
    }
}
