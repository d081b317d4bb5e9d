/*
 * One row class, which ServiceCore<T> maps to the table SA_WO_SD. Update and Delete match its rows
 * by WO_SD_NO_P alone.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrateRex.Qx.Permit.Domain
{
    public class SA_WO_SD
    {
        [Key]
        public string WO_SD_NO_P { get; set; }
        public string COMPANY_ID { get; set; }
        public string WO_SD_IC { get; set; }
        public string WO_SD_DE { get; set; }
        public int? WO_SD_ST_NO { get; set; }
        public string WO_SD_ROLE { get; set; }
        public string WO_SD_IS_ID { get; set; }
        public string WO_SD_LB_NO { get; set; }
        public string PE_WF_VE { get; set; }
        public DateTime? SY_IS { get; set; }
        /// <summary>
        /// The property is nullable, so a NULL column read stays null rather than 0.
        /// </summary>
        public int? DELETEFLAG { get; set; }
    }
}
