/*
 * Declares six integer-backed codes numbered 0 to 5 in order; None, being 0, is the default value.
 */
using UnityEngine;

using System.Xml.Serialization;

namespace Lorsalio {
    public enum ProductStateCode :int {
        None,
        Fetching,
        Done,
        Error,
        ErrorNA,
        Refreshing
    }

}
