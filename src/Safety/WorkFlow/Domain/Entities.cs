/*
 * Two row classes with no [Key] property, so ServiceCore<T> can read and add their rows, while
 * Update and Delete throw InvalidOperationException.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrateRex.Qx.Safety.WorkFlow.Domain
{
    public class LU_GN_ST
    {
        /// <summary>
        /// The property is not nullable, so a NULL column read leaves it 0.
        /// </summary>
        public int GN_ST_ST_P { get; set; }
        public string GN_ST_DE { get; set; }
        public string GN_ST_EN { get; set; }
        public string GN_ST_FL { get; set; }
        public string SYS_ID { get; set; }
        public int? DELETEFLAG { get; set; }
    }

    public class OA_ADDWORKFLOWLOG
    {
        public string FORMNAME { get; set; }
        public string WORKFLOWNAME { get; set; }
        public string GN_FR_ST { get; set; }
        public string GN_TO_ST { get; set; }
        public DateTime? SETTIME { get; set; }
        public string COMPANYID { get; set; }
    }
}
