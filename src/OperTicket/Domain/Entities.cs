/*
 * Row classes for three tables, each mapped by ServiceCore<T> to the table named after its class
 * and each writable property to the column of that name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrateRex.Qx.OperTicket.Domain
{
    public class OP_OP_TK
    {
        /// <summary>
        /// This is the only key, so Update and Delete match rows on this column alone.
        /// </summary>
        [Key]
        public string OP_OP_ID { get; set; }
        public string OP_OP_YX_ID { get; set; }
        /// <summary>
        /// The property is nullable, so a NULL column read leaves it null rather than 0.
        /// </summary>
        public int? OP_OP_TY { get; set; }
        public int? OP_ST_ID { get; set; }
        public int? OP_TD_TY { get; set; }
        public string OP_OP_NM { get; set; }
        public string OP_IC_NO { get; set; }
        public string OP_PE_ID { get; set; }
        public string OP_FR_XK { get; set; }
        public string OP_TO_XK { get; set; }
        public string OP_RA_ID { get; set; }
        public DateTime? OP_RA_DT { get; set; }
        public string COMPANY_ID { get; set; }
    }

    public class LK_OP_CMD
    {
        [Key]
        public string OP_CMD_ID { get; set; }
        public string OP_OP_ID { get; set; }
        public string OP_IC_NO { get; set; }
        public string CMD_TY_ID { get; set; }
        public string CMD_VB_ID { get; set; }
        public string OP_CMD_TY { get; set; }
        public string OP_CMD_DE { get; set; }
        public int? CMD_ORDER { get; set; }
        public string EQ_MA_NO_P { get; set; }
        public string HA_EQ_ID { get; set; }
        public string COMPANY_ID { get; set; }
    }

    /// <summary>
    /// No property has [Key], so Update and Delete throw InvalidOperationException from WhereKeys.
    /// Rows of this table can only be added and read.
    /// </summary>
    public class OP_EQ_ST_RD
    {
        public string ST_RD_EN { get; set; }
        public string EQ_MA_NO_P { get; set; }
        public DateTime? ST_RD_DT { get; set; }
        public int? ST_RD_NEW { get; set; }
        public int? ST_RD_OLD { get; set; }
        public string COMPANY_ID { get; set; }
    }
}
