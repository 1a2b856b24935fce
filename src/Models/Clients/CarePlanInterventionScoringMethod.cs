/*
 * Stores a scoring method with its option list flattened into one JSON text column. ValuesJson
 * serializes Values when read and rebuilds it when assigned. Because of the Ignore attributes, the
 * database sees only the string and JSON payloads carry only Values.
 */
using IxnoTo.EltaNix.Common.Extensions;
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;

namespace IxnoTo.EltaNix.Models.Clients
{
    /// <summary>
    /// Represents a single scoring method used by interventions in the app
    /// </summary>
    public class CarePlanInterventionScoringMethod
    {
        [PrimaryKey]
        public int CarePlanInterventionScoringMethodUID { get; set; }

        public string Description { get; set; }

        [JsonIgnore]
        public string ValuesJson
        {
            get
            {
                // A null Values list is written as the JSON text null.
                return JsonConvert.SerializeObject(this.Values);
            }
            set
            {
                // When the text fails the check, Values becomes an empty list rather than null.
                this.Values = StringExtensions.NotNullOrEmpty(value) ? JsonConvert.DeserializeObject<List<CarePlanInterventionScoringMethodValue>>(value) : new List<CarePlanInterventionScoringMethodValue>();
            }
        }

        [Ignore]
        public List<CarePlanInterventionScoringMethodValue> Values { get; set; }
    }
}
