/*
 * Builds the display name of a logistic request: a non-empty nameOverride wins, a missing endpoint
 * or product gives an empty string, and otherwise the format is filled with the building name,
 * then the product name.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [LocalizedType]
    public class LogisticNetworkLocalization : MonoBehaviour
    {
        [TextArea]
        public string requestNameFormat;

        public string GetRequestName(LogisticRequest request)
        {
            if (!string.IsNullOrEmpty(request.nameOverride))
            {
                return request.nameOverride;
            }

            if (!request.endpoint || !request.product)
            {
                return string.Empty;
            }

            try
            {
                return string.Format(requestNameFormat, request.endpoint.buildingName, request.product.productName);
            }
            catch (System.FormatException)
            {
                // A malformed format falls back to the raw format text instead of throwing.
                return requestNameFormat;
            }
        }
    }
}
