// Stand-in for the maker's kiosk-operations component: runs one operation of the plug-in's processor for a
// kiosk request given as JSON and answers with the JSON response or the error.
using System;
using System.Reflection;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.Component.KioskExternalOperations.Handlers
{
    internal static class ExternalOperationHandler
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Converters = { new VersionConverter(), new StringEnumConverter() }
        };

        /// <summary>
        /// JSON request in; the JSON response, "error &lt;code&gt;: &lt;message&gt;" for an
        /// <see cref="ExternalOperationException"/>, or "error: &lt;message&gt;" for any other failure out.
        /// </summary>
        public static string Handle(MethodInfo operation, string name, string requestJson)
        {
            var processor = ExternalOperationInstanceFactory.CreateInstance?.Invoke(operation.DeclaringType)
                ?? throw new InvalidOperationException("ExternalOperationInstanceFactory.CreateInstance gives no processor");
            var requestType = operation.GetParameters()[0].ParameterType;
            var implementation = processor.GetType().GetMethod(operation.Name, new[] { requestType });
            if (implementation?.GetCustomAttribute<MethodNotImplementedAttribute>() != null)
                return $"error: operation {name} is not supported";

            try
            {
                var request = JsonConvert.DeserializeObject(string.IsNullOrWhiteSpace(requestJson) ? "{}" : requestJson, requestType, Settings);
                return JsonConvert.SerializeObject(operation.Invoke(processor, new[] { request }), Settings);
            }
            catch (TargetInvocationException e) when (e.InnerException is ExternalOperationException x)
            {
                return $"error {x.Code}: {x.Message}";
            }
            catch (TargetInvocationException e)
            {
                return $"error: {e.InnerException?.Message}";
            }
            catch (JsonException e)
            {
                return $"error: {e.Message}";
            }
        }
    }
}
