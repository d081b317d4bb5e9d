/*
 * Moves LK_IS_MT logging off the caller's thread. Each IC_IS_MonitoringInfo call packs its
 * arguments into a MonitoringThreadEntity and starts a new background thread, which hands them to
 * IC_IS_Monitoring.MonitoringRecordByList. A static lock lets only one such thread write at a
 * time, so concurrent batches run one after another rather than interleaving. The caller gets no
 * result, and any error inside the worker is discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BrateRex.Qx.IsoCert.Domain;
using BrateRex.Qx.IsoCert.HelperInfo;

namespace BrateRex.Qx.IsoCert.HelperInfo
{
    public class IC_IS_MonitoringThread
    {
        /// <summary>
        /// 安措监控线程
        /// </summary>
        /// <param name="LK_IC_IS_List">LK_IC_IS集合List</param>
        /// <param name="UP_DateTime">当前操作时间</param>
        /// <param name="UP_User_Code">当前操作用户</param>
        /// <param name="MonitoringType">Add New Delete</param>
        /// <param name="CompanyCode">公司</param>
        /// <param name="codeId"> </param>
        /// <param name="SA_IC_ST">安规状态 为空则默认取安规状态 否则为传入状态</param>
        public static void IC_IS_MonitoringInfo(IList<LK_IC_IS> LK_IC_IS_List, DateTime UP_DateTime, string UP_User_Code,string MonitoringType,string CompanyCode, string codeId = null, int? SA_IC_ST = null)
        {
            // A background thread does not keep the process alive, so a batch still waiting or
            // running at shutdown may never be written.
            Thread thread = new Thread(IC_IS_MonitoringFuctionByModelList);
            thread.IsBackground = true;
            // ToList copies the caller's list, so adding or removing entries afterwards does not
            // change this batch, though the entries themselves are shared. A null list throws
            // here, on the caller's thread.
            thread.Start(new MonitoringThreadEntity() { LK_IC_IS_List = LK_IC_IS_List.ToList(), UP_DateTime = UP_DateTime, UP_User_Code = UP_User_Code, MonitoringType = MonitoringType, CompanyCode = CompanyCode, SA_IC_ST = SA_IC_ST });
        }

        /// <summary>
        /// 安措监控线程
        /// </summary>
        /// <param name="model">LK_IC_IS实体</param>
        /// <param name="UP_DateTime">当前操作时间</param>
        /// <param name="UP_User_Code">当前操作用户</param>
        /// <param name="MonitoringType">Add New Delete</param>
        /// <param name="CompanyCode">公司</param>
        /// <param name="codeId"> </param>
        /// <param name="SA_IC_ST">安规状态 为空则默认取安规状态 否则为传入状态</param>
        public static void IC_IS_MonitoringInfo(LK_IC_IS model, DateTime UP_DateTime, string UP_User_Code, string MonitoringType, string CompanyCode, string codeId = null, int? SA_IC_ST = null)
        {
            Thread thread = new Thread(IC_IS_MonitoringFuctionByModelList);
            thread.IsBackground = true;
            // Wraps the single model in a one-item list so both overloads reach the same worker.
            IList<LK_IC_IS> _LK_IC_IS_List = new List<LK_IC_IS>();
            _LK_IC_IS_List.Add(model);
            thread.Start(new MonitoringThreadEntity() { LK_IC_IS_List = _LK_IC_IS_List, UP_DateTime = UP_DateTime, UP_User_Code = UP_User_Code, MonitoringType = MonitoringType, CompanyCode = CompanyCode, SA_IC_ST = SA_IC_ST });
        }



        /// <summary>
        /// Static, so it serializes workers across every call in the process; waiting threads are
        /// not guaranteed to acquire it in call order.
        /// </summary>
        static object objLock = new object();
        /// <summary>
        /// 安措监控线程实体
        /// </summary>
        private class MonitoringThreadEntity
        {
            public DateTime UP_DateTime { get; set; }
            public string UP_User_Code { get; set; }
            public string MonitoringType { get; set; }
            public string codeId { get; set; }
            public int? SA_IC_ST { get; set; }
            public string CompanyCode { get; set; }
            public IList<LK_IC_IS> LK_IC_IS_List { get; set; }
        }


        /// <summary>
        /// 生产安措监控异步执行方法
        /// </summary>
        private static void IC_IS_MonitoringFuctionByModelList(object sender)
        {
            // The whole batch runs while holding the lock, so one slow batch delays every thread
            // waiting behind it.
            lock (objLock)
            {
                try
                {
                    MonitoringThreadEntity _threadEntity = (MonitoringThreadEntity)sender;
                    // An empty list skips MonitoringRecordByList, so no ID request is made for
                    // zero entries.
                    if (_threadEntity.LK_IC_IS_List.Count > 0)
                    {
                        IC_IS_Monitoring _IC_IS_Monitoring = new IC_IS_Monitoring();
                        // The returned error text is not used and the catch below is empty, so a
                        // failed batch leaves no sign at this level.
                        _IC_IS_Monitoring.MonitoringRecordByList(_threadEntity.LK_IC_IS_List, _threadEntity.UP_DateTime, _threadEntity.UP_User_Code, _threadEntity.MonitoringType, _threadEntity.CompanyCode, _threadEntity.codeId, _threadEntity.SA_IC_ST);
                    }
                }
                catch
                {
                }
            }
        }
    }

}
