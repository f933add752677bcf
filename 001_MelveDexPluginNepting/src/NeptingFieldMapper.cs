using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using static MelveDex.Plugin.Nepting.Requests.NeptingBaseRequest;
using MelveDex.Plugin.Nepting.Responses;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Nepting
{
    /// <summary>
    /// Maps properties to Nepting fields by attribute: FieldNameAttribute for requests and
    /// RespFieldNameAttribute for responses. Properties without an attribute are ignored.
    /// </summary>
    internal class NeptingFieldMapper:INeptingFieldMapper
    {
        IPluginLogger _pluginLogger;
        INeptingSDK _neptingSDK;

        public NeptingFieldMapper(IPluginLogger pluginLogger, INeptingSDK neptingSDK)
        {
            _pluginLogger = pluginLogger;
            _neptingSDK = neptingSDK;
        }
        /// <summary>
        /// Set the request fields using property in the object.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="requestObject"></param>
        public void SetRequestFields(IntPtr request, object requestObject)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Setting request message fields in Nepting.");
            var properties = GetPropertiesWithFieldNames(requestObject);

            foreach (var propertyInfo in properties)
            {
                SetField(request, propertyInfo, requestObject);
            }
        }

        /// <summary>
        /// Retrive the response value from the nepting and set to NeptingResponse class
        /// </summary>
        /// <param name="response"></param>
        /// <param name="neptingRespObj"></param>
        /// <returns></returns>
        public NeptingResponse RetrieveResponseFieldsFromNepting(IntPtr response, NeptingResponse neptingRespObj)
        {
            // get message fields and update respective value in response object
            _pluginLogger.Log(LoggingLevel.INFO, "Retrieving the response fields.");
            int index = 0;
            IntPtr fieldName;
            // The SDK returns a zero pointer after the last field name, and that ends the loop.
            // Names are read as ANSI strings.
            while ((fieldName = _neptingSDK.GetNepFieldNameAt(response, index++)) != IntPtr.Zero)
            {
                // Reply fields with no matching response property are skipped.
                CallRetrieveAndSet(neptingRespObj, Marshal.PtrToStringAnsi(fieldName), response);
            }
            return neptingRespObj;
        }
        /// <summary>
        /// Retrive the request class properties
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        IEnumerable<(PropertyInfo, FieldNameAttribute)> GetPropertiesWithFieldNames(object obj)
        {
            foreach (PropertyInfo propertyInfo in obj.GetType().GetProperties())
            {
                FieldNameAttribute fieldNameAttribute = propertyInfo.GetCustomAttribute<FieldNameAttribute>();
                if (fieldNameAttribute != null)
                {
                    yield return (propertyInfo, fieldNameAttribute);
                }
            }
        }
        /// <summary>
        /// Set the given field and values to nepting through Nepting SDK.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="propertyInfo"></param>
        /// <param name="requestObject"></param>
        /// <exception cref="EFTException"></exception>
        void SetField(IntPtr request, (PropertyInfo Item1, FieldNameAttribute Item2) propertyInfo, object requestObject)
        {
            // A List property becomes one repeatable field entry per item, each set under the same
            // field name.
            if (CheckIsList(propertyInfo.Item1))
            {
                object value = propertyInfo.Item1.GetValue(requestObject);
                if (value is IEnumerable listValues && !(value is string))
                {
                    // logic to handle list property
                    foreach (var item in listValues)
                    {
                        string fieldValue = item as string;
                        if (string.IsNullOrEmpty(fieldValue))
                        {
                            // The first null, empty or non-string item ends the whole list, so the
                            // items after it are never sent.
                            return;
                        }
                        string fieldName = propertyInfo.Item2.Name;

                        // Set the data to message
                        int result = _neptingSDK.SetNepField(request, fieldName, fieldValue);

                        if (result <= 0)
                        {
                            LogErrorAndThrow($"Failed to set field in Nepting, fieldName: {fieldName}, fieldValue: {fieldValue}");
                        }
                    }
                    // The scalar path below is only reached for List properties whose value is
                    // null.
                    return;
                }
            }
            // Only string properties are sent. Values of other types become null through the "as"
            // cast and are skipped.
            var fieldValue_ = propertyInfo.Item1.GetValue(requestObject) as string;
            if (string.IsNullOrEmpty(fieldValue_))
            {
                return;
            }
            string fieldName_ = propertyInfo.Item2.Name;


            // Set the data to message
            int result_ = _neptingSDK.SetNepField(request, fieldName_, fieldValue_);

            if (result_ <= 0)
            {
                LogErrorAndThrow($"Failed to set field in Nepting, fieldName: {fieldName_}, fieldValue: {fieldValue_}");
            }
        }
        /// <summary>
        /// Set the field to the through field propertyInfo in respective data type.
        /// </summary>
        /// <param name="neptingResponse"></param>
        /// <param name="fieldName"></param>
        /// <param name="response"></param>
        void CallRetrieveAndSet(NeptingResponse neptingResponse, string fieldName, IntPtr response)
        {
            PropertyInfo newPropertyInfo = GetPropertyByFieldName(neptingResponse, fieldName);
            if (newPropertyInfo == null)
            {
                return;
            }
            if (CheckIsList(newPropertyInfo))
            {
                var rfieldValue = RetrieveRFieldValue(response, fieldName);
                // The upper-cased name is passed in but not used by SetResponseFieldValue.
                SetResponseFieldValue(neptingResponse, fieldName.ToUpper(), rfieldValue, newPropertyInfo);
                return;
            }
            var fieldValue = RetrieveFieldValue(response, fieldName);
            SetResponseFieldValue(neptingResponse, fieldName.ToUpper(), fieldValue, newPropertyInfo);

        }
        void LogErrorAndThrow(string message)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, message);
            // The detailed field and value go only to the log, while callers get a generic
            // message.
            throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Unable to process the request");
        }
        string RetrieveFieldValue(IntPtr response, string fieldName)
        {
            return Marshal.PtrToStringAnsi(_neptingSDK.GetNepField(response, fieldName));
        }
        List<string> RetrieveRFieldValue(IntPtr response, string fieldName)
        {
            List<string> seatId = new List<string>();
            var index = 0;
            IntPtr fieldValue;
            // Reads repeatable entries from index 0 until the SDK returns a zero pointer. A
            // missing field gives an empty list.
            while ((fieldValue = _neptingSDK.GetRepeatableNepField(response, fieldName, index++)) != IntPtr.Zero)
            {
                seatId.Add(Marshal.PtrToStringAnsi(fieldValue));
            }
            return seatId;
        }
        /// <summary>
        /// Set the given value to respective property in the response object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="fieldName"></param>
        /// <param name="newValue"></param>
        /// <param name="property"></param>
        void SetResponseFieldValue(NeptingResponse obj, string fieldName, object newValue, PropertyInfo property)
        {
            property.SetValue(obj, newValue);
        }
        /// <summary>
        /// Get the property by name from the response object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        PropertyInfo GetPropertyByFieldName(NeptingResponse obj, string fieldName)
        {
            PropertyInfo[] properties = obj.GetType().GetProperties();
            foreach (PropertyInfo property in properties)
            {
                var attribute = property.GetCustomAttribute<NeptingResponse.RespFieldNameAttribute>();
                // Matching ignores case, and the first property with a matching attribute is used.
                if (attribute != null && attribute.Name.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                {
                    return property;
                }
            }
            return null;
        }
        /// <summary>
        /// Check the property type is List or not
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        bool CheckIsList(PropertyInfo property)
        {
            // Only List<T> itself counts; arrays and other collections go through the scalar path.
            return property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(List<>);

        }
    }
}
