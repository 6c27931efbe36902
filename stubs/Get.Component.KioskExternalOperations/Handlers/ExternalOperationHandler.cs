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
    public class ExternalOperationHandler
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Converters = { new VersionConverter(), new StringEnumConverter() }
        };

        private readonly Type _processorType;
        private readonly MethodInfo _operation;

        public ExternalOperationHandler(Type processorType, MethodInfo operation)
        {
            _processorType = processorType;
            _operation = operation;
        }

        /// <summary>
        /// JSON request in; the JSON response, "error &lt;code&gt;: &lt;message&gt;" for an
        /// <see cref="ExternalOperationException"/>, or "error: &lt;message&gt;" for any other failure out.
        /// </summary>
        public string Handle(string requestJson)
        {
            var processor = ExternalOperationInstanceFactory.CreateInstance?.Invoke(_processorType)
                ?? throw new InvalidOperationException("ExternalOperationInstanceFactory.CreateInstance gives no processor");
            var implementation = processor.GetType().GetMethod(_operation.Name, new[] { _operation.GetParameters()[0].ParameterType });
            if (implementation?.GetCustomAttribute<MethodNotImplementedAttribute>() != null)
                return $"error: operation {_operation.Name.Substring(0, _operation.Name.Length - "Operation".Length)} is not supported";

            try
            {
                var request = JsonConvert.DeserializeObject(string.IsNullOrWhiteSpace(requestJson) ? "{}" : requestJson,
                    _operation.GetParameters()[0].ParameterType, Settings);
                var response = _operation.Invoke(processor, new[] { request });
                return JsonConvert.SerializeObject(response, Settings);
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
