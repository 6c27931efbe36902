/*
 * Holds the department list, and an inverse flag, for a store specification.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Get.Plugin.SmartScanner.Dtos
{
    public class EffectiveDirectWriteoffStoreSpecification
    {
        public List<object> Departments { get; set; }

        public bool Inverse { get; set; }
    }
}
