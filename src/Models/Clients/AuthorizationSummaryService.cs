/*
 * Groups AuthorizationSummary entries under one service description and builds a multi-line text
 * from them. SetSummary must be called after Summaries is filled; until then Summary stays null.
 */
using System.Collections.Generic;
using System.Text;

using System.ComponentModel;

namespace IxnoTo.EltaNix.Models.Clients
{
    /// <summary>
    /// Provides the summary of authorizations for a service
    /// </summary>
    public class AuthorizationSummaryService
    {
        private string _Summary = null;

        /// <summary>
        /// Human readable description of the service
        /// </summary>
        public string Description { get; set; }

        public List<AuthorizationSummary> Summaries { get; set; } = new List<AuthorizationSummary>();

        public int ServiceUID { get; set; }

        public void SetSummary()
        {
            StringBuilder sb = new StringBuilder("");

            foreach (AuthorizationSummary item in Summaries)
            {
                // A newline goes only between entries and each entry is indented three spaces. For
                // example, two entries "A" and "B" give "   A\n   B".
                if (sb.Length > 0)
                {
                    sb.Append("\n");
                }
                sb.Append("   ");
                sb.Append(item.SummaryWithoutService);
            }

            _Summary = sb.ToString();
        }

        public string Summary
        {
            get
            {
                return _Summary;
            }

            // The setter discards the assigned value and clears the cached text. SetSummary has to
            // run again to rebuild it.
            set { _Summary = null; }
        }

        /// <summary>
        /// If SetSummary has not run, Summary is null and the result is Description followed by a
        /// bare newline.
        /// </summary>
        public string Description2 { get { return this.Description + "\n" + this.Summary; } }

        
    }
}
