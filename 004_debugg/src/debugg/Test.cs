/*
 * Copies invoice data from the encrypted SQLite file cc3268.dll in the startup folder into
 * collection2.db. Each SQL script attaches the source as sk_db with its key, copies rows with
 * INSERT OR IGNORE or updates them, and then detaches the source, all through
 * SqliteBase.executeSQL on the target connection. The header copy is split into date ranges built
 * by getDates from a row count and the earliest invoice date, both read from the source through
 * SqliteBase.findOne. aa runs the header, list, detail and void scripts, while bb runs only a
 * joined list copy per range and then reads the count query with its own SQLiteConnection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data.SQLite;
using EvmeRix;

namespace debugg
{
    class Test
    {

        /// <summary>
        /// Runs the full copy: headers in date batches, then list and detail rows in one pass each,
        /// then the void-flag update, writing progress and counts to the console.
        /// </summary>
        public void aa()
		{
			
			
			// This suffix opens the source file directly, and DB_password carries the same key for
			// the ATTACH ... key clause in the scripts.
			string EN_password = ";Pooling=true; Password=<db-password>;";
			String DB_password = "<db-password>";
			//源库路径
			string path = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "cc3268.dll");

			String destColumns="FPZL,FPDM,FPHM,KPJH,XSDJBH,GFMC,GFSH,GFDZDH,GFYHZH,XFMC,XFSH,XFDZDH,XFYHZH,XSBM,YDXS,JMBBH,MW,KPRQ,SSYF,HJJE,SLV,HJSE,ZYSPMC,SPSM,JZPZHM,BZ,KPR,SKR,FHR,DYBZ,QDBZ,GFBH,HZTZDH,SPBH,ZFBZ,BSBZ,XFBZ,JYM,BSQ,XZBZ,PZLB,PZHM,PZYWH,PZZT,PZRQ,HXM,SYH,SBBZ,YYSBZ,WKBZ,DJBZ,CM,DLGRQ,KHYHMC,KHYHZH,TYDH,QYD,ZHD,XHD,MDD,YYZZH,HYBM,XFDZ,XFDH,JQBH,SCCJMC,YSHWXX,BSZT,SIGN,ZFRQ,WSPZHM,LZDMHM,BSCS,PZWLYWH,BSRZ,DZSYH,KPSXH,BMBBBH,SPSM_BM,YDBS,DKBDBS";
			String orgColumns="FPZL,FPDM,AddPrefixFun(FPHM) as FPHM,KPJH,XSDJBH,GFMC,GFSH,GFDZDH,GFYHZH,XFMC,XFSH,XFDZDH,XFYHZH,XSBM,YDXS,JMBBH,MW,KPRQ,SSYF,HJJE,SLV,HJSE,ZYSPMC,SPSM,JZPZHM,BZ,KPR,SKR,FHR,DYBZ,QDBZ,GFBH,HZTZDH,SPBH,ZFBZ,BSBZ,XFBZ,JYM,BSQ,XZBZ,PZLB,PZHM,PZYWH,PZZT,PZRQ,HXM,SYH,SBBZ,YYSBZ,WKBZ,DJBZ,CM,DLGRQ,KHYHMC,KHYHZH,TYDH,QYD,ZHD,XHD,MDD,YYZZH,HYBM,XFDZ,XFDH,JQBH,SCCJMC,YSHWXX,BSZT,SIGN,ZFRQ,WSPZHM,LZDMHM,BSCS,PZWLYWH,BSRZ,DZSYH,KPSXH,BMBBBH,SPSM_BM,YDBS,DKBDBS";
			StringBuilder sqlXXFP =new StringBuilder();  
			// Single quotes in the path are doubled so it stays a valid SQL string literal, so
			// C:\it's\cc3268.dll becomes 'C:\it''s\cc3268.dll'.
			sqlXXFP.AppendFormat("ATTACH DATABASE '{0}' as sk_db key '"+ DB_password + "';", path.Replace("'", "''"));
			// SKLX goes in front of the target list and the literal 1 in front of the select list,
			// so every copied header gets SKLX = 1 and the remaining columns pair up by position
			// with destColumns.
			sqlXXFP.Append("insert or ignore into XXFP (SKLX,"+destColumns+")");
			sqlXXFP.Append(" select 1,"+orgColumns);
			sqlXXFP.Append(" from sk_db.XXFP where 1=1 ");
			// Both bounds are inclusive and compared as text, and the fixed yyyy-MM-dd HH:mm:ss
			// format makes text order match time order.
			sqlXXFP.Append(" and KPRQ >= @startDate and KPRQ <= @endDate;");
			sqlXXFP.Append(" DETACH DATABASE 'sk_db';");

			// List rows from XXFP_XHQD and detail rows from XXFP_MX both land in the target
			// XXFP_MX; only the list copy fills MXXH and MXYH.
			destColumns = "FPZL,FPDM,FPHM,FPMXXH,XSDJBH,FPHXZ,JE,SLV,SE,SPMC,SPSM,GGXH,JLDW,SL,DJ,HSJBZ,SPBH,DJMXXH,MXXH,MXYH,FLBM,XSYH,YHSM,LSLVBS";
			orgColumns = "a.FPZL,a.FPDM,AddPrefixFun(a.FPHM) as FPHM,a.FPMXXH,a.XSDJBH,a.FPHXZ,a.JE,a.SLV,a.SE,a.SPMC,a.SPSM,a.GGXH,a.JLDW,a.SL,a.DJ,a.HSJBZ,a.SPBH,a.DJMXXH,a.MXXH,a.MXYH,a.FLBM,a.XSYH,a.YHSM,a.LSLVBS";
			StringBuilder sqlXXFP_XHQD = new StringBuilder();
			sqlXXFP_XHQD.AppendFormat("ATTACH DATABASE '{0}' as sk_db key '" + DB_password + "';", path.Replace("'", "''"));
			// INSERT OR IGNORE skips rows that would break a uniqueness constraint on the target
			// instead of aborting the whole script.
			sqlXXFP_XHQD.Append("insert or ignore into XXFP_MX (" + destColumns + ") select " + orgColumns + " from sk_db.XXFP_XHQD a;");
			sqlXXFP_XHQD.Append("DETACH DATABASE 'sk_db';");


			destColumns = "FPZL,FPDM,FPHM,FPMXXH,XSDJBH,FPHXZ,JE,SLV,SE,SPMC,SPSM,GGXH,JLDW,SL,DJ,HSJBZ,SPBH,DJMXXH,FLBM,XSYH,YHSM,LSLVBS";
			orgColumns = "a.FPZL,a.FPDM,AddPrefixFun(a.FPHM) as FPHM,a.FPMXXH,a.XSDJBH,a.FPHXZ,a.JE,a.SLV,a.SE,a.SPMC,a.SPSM,a.GGXH,a.JLDW,a.SL,a.DJ,a.HSJBZ,a.SPBH,a.DJMXXH,a.FLBM,a.XSYH,a.YHSM,a.LSLVBS";
			StringBuilder sqlXXFP_MX = new StringBuilder();
			sqlXXFP_MX.AppendFormat("ATTACH DATABASE '{0}' as sk_db key '" + DB_password + "';", path.Replace("'", "''"));
			sqlXXFP_MX.Append("insert or ignore into XXFP_MX (" + destColumns + ") select " + orgColumns + " from sk_db.XXFP_MX a;");
			sqlXXFP_MX.Append("DETACH DATABASE 'sk_db';");

			StringBuilder sqlZF = new StringBuilder();
			sqlZF.AppendFormat("ATTACH DATABASE '{0}' as sk_db key '"+ DB_password + "';", path.Replace("'", "''"));
			// Invoices are matched by the concatenation FPDM||FPHM. Only rows still at ZFBZ = 0
			// are flipped, which keeps a second run from touching them again. The source's FPHM
			// goes through AddPrefixFun, padded as it was when copied.
			sqlZF.Append("update XXFP set ZFBZ = 1,SENDSTATUS = 0,ZFRQ = (select b.ZFRQ from sk_db.XXFP b where (XXFP.FPDM||XXFP.FPHM) = (b.FPDM||AddPrefixFun(b.FPHM))) where ZFBZ = 0 and (FPDM||FPHM) in (select (FPDM||AddPrefixFun(FPHM)) from sk_db.XXFP where 1=1 and ZFBZ = 1 and KPRQ >= @lastMonthsStart);");
			sqlZF.Append("DETACH DATABASE 'sk_db';");
			Hashtable ZFParameters = new Hashtable();
			ZFParameters.Add("lastMonthsStart", "2020-10-01 00:00:00");
			// dbFile is the target, and databasePath is the same source file as path, opened
			// directly for the count and minimum-date queries.
			string dbFile = System.Windows.Forms.Application.StartupPath + "\\collection2.db";
			string databasePath = System.Windows.Forms.Application.StartupPath + "\\cc3268.dll";
			var dbConnection = "Data Source=" + dbFile;
			var fpConnection = "Data Source=" + databasePath+ EN_password;
			string fpRQ = "2014-01-01 00:00:00";
			string fpSJ = "2020-11-30 23:59:59";
			Hashtable selectParams = new Hashtable();
			selectParams.Add("startDate", fpRQ);
			selectParams.Add("endDate", fpSJ);
			int FPDataCount = 0;
			// The number of source headers in the whole window decides how many ranges getDates
			// produces.
			string selectNum = "select count(*) as count from XXFP where KPRQ > @startDate and KPRQ <= @endDate ";
			Hashtable row = SqliteBase.findOne(fpConnection, selectNum, selectParams);
			if (row != null && row.Contains("count"))
			{
				FPDataCount = Convert.ToInt32(row["count"]);
			}
			// The earliest invoice at or after 2014-01-01 becomes the start of the first range, so
			// no range covers the empty years before the data begins.
			string fpKPRQ = "select min(KPRQ) as start from XXFP where KPRQ >= @startDate";
			row = SqliteBase.findOne(fpConnection, fpKPRQ, selectParams);
			if (row != null && row.Contains("start"))
			{
				fpRQ = row["start"].ToString();
			}
			Console.WriteLine("总数：" + FPDataCount);
			Console.WriteLine("最小开票日期：" + fpRQ);
			List<string> sqlLimits = getDates(FPDataCount, fpRQ, fpSJ);
			int count = 0;
			Console.WriteLine("开始时间：{0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			foreach (string batch in sqlLimits)
			{
				String[] dates = batch.Split('_');
				string startDate = dates[0];
				string endDate = dates[1];
				// The table is cleared and refilled because Hashtable.Add throws on a key that is
				// already present.
				selectParams.Clear();
				selectParams.Add("startDate", startDate);
				selectParams.Add("endDate", endDate);
				// The whole attach, insert and detach script runs once per range, and the counts
				// it returns are added up in count.
				count = count + SqliteBase.executeSQL(dbConnection, sqlXXFP.ToString(), selectParams);
				Console.WriteLine("受影响的行:{0}", count);
			}
			Console.WriteLine("采集发票数：{0}", count);
			// The list and detail scripts run once over the whole source with no date bounds; the
			// last range's parameters are passed along, but neither script refers to them.
			int countQD = SqliteBase.executeSQL(dbConnection, sqlXXFP_XHQD.ToString(), selectParams);
			Console.WriteLine("采集清单数：{0}", countQD);

			int countMX = SqliteBase.executeSQL(dbConnection, sqlXXFP_MX.ToString(), selectParams);
			Console.WriteLine("采集明细数：{0}", countMX);
			// The void update gets its own table, which holds only lastMonthsStart.
			int countZF = SqliteBase.executeSQL(dbConnection, sqlZF.ToString(), ZFParameters);
			Console.WriteLine("采集作废数：{0}", countZF);
			Console.WriteLine("结束时间：{0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
		}
    /// <summary>
    /// A variant that copies only list rows, limited per date range to invoices whose source header
    /// has QDBZ = 1, and then runs the count query on the source over its own connection.
    /// </summary>
    public void bb() {
			
			
			string EN_password = ";Pooling=true; Password=<db-password>;";
			String DB_password = "<db-password>";
			//源库路径
			string path = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "cc3268.dll");

			String destColumns="FPZL,FPDM,FPHM,KPJH,XSDJBH,GFMC,GFSH,GFDZDH,GFYHZH,XFMC,XFSH,XFDZDH,XFYHZH,XSBM,YDXS,JMBBH,MW,KPRQ,SSYF,HJJE,SLV,HJSE,ZYSPMC,SPSM,JZPZHM,BZ,KPR,SKR,FHR,DYBZ,QDBZ,GFBH,HZTZDH,SPBH,ZFBZ,BSBZ,XFBZ,JYM,BSQ,XZBZ,PZLB,PZHM,PZYWH,PZZT,PZRQ,HXM,SYH,SBBZ,YYSBZ,WKBZ,DJBZ,CM,DLGRQ,KHYHMC,KHYHZH,TYDH,QYD,ZHD,XHD,MDD,YYZZH,HYBM,XFDZ,XFDH,JQBH,SCCJMC,YSHWXX,BSZT,SIGN,ZFRQ,WSPZHM,LZDMHM,BSCS,PZWLYWH,BSRZ,DZSYH,KPSXH,BMBBBH,SPSM_BM,YDBS,DKBDBS";
			String orgColumns="FPZL,FPDM,AddPrefixFun(FPHM) as FPHM,KPJH,XSDJBH,GFMC,GFSH,GFDZDH,GFYHZH,XFMC,XFSH,XFDZDH,XFYHZH,XSBM,YDXS,JMBBH,MW,KPRQ,SSYF,HJJE,SLV,HJSE,ZYSPMC,SPSM,JZPZHM,BZ,KPR,SKR,FHR,DYBZ,QDBZ,GFBH,HZTZDH,SPBH,ZFBZ,BSBZ,XFBZ,JYM,BSQ,XZBZ,PZLB,PZHM,PZYWH,PZZT,PZRQ,HXM,SYH,SBBZ,YYSBZ,WKBZ,DJBZ,CM,DLGRQ,KHYHMC,KHYHZH,TYDH,QYD,ZHD,XHD,MDD,YYZZH,HYBM,XFDZ,XFDH,JQBH,SCCJMC,YSHWXX,BSZT,SIGN,ZFRQ,WSPZHM,LZDMHM,BSCS,PZWLYWH,BSRZ,DZSYH,KPSXH,BMBBBH,SPSM_BM,YDBS,DKBDBS";
			StringBuilder sqlXXFP =new StringBuilder();  
			sqlXXFP.Append("insert or ignore into XXFP (SKLX,"+destColumns+")");
			sqlXXFP.Append(" select 1,"+orgColumns);
			sqlXXFP.Append(" from sk_db.XXFP where 1=1 ");
			sqlXXFP.Append(" and KPRQ >= @startDate and KPRQ <= @endDate;");
			 string destColumns2="FPZL,FPDM,FPHM,FPMXXH,XSDJBH,FPHXZ,JE,SLV,SE,SPMC,SPSM,GGXH,JLDW,SL,DJ,HSJBZ,SPBH,DJMXXH,MXXH,MXYH,FLBM,XSYH,YHSM,LSLVBS";
			string orgColumns2="a.FPZL,a.FPDM,AddPrefixFun(a.FPHM) as FPHM,a.FPMXXH,a.XSDJBH,a.FPHXZ,a.JE,a.SLV,a.SE,a.SPMC,a.SPSM,a.GGXH,a.JLDW,a.SL,a.DJ,a.HSJBZ,a.SPBH,a.DJMXXH,a.MXXH,a.MXYH,a.FLBM,a.XSYH,a.YHSM,a.LSLVBS";
			StringBuilder sqlXXFP_XHQD =new StringBuilder();  
			  
			// List rows are matched to their source header by FPDM, FPZL and FPHM, with
			// AddPrefixFun applied to both sides so the numbers compare in the same form.
			sqlXXFP_XHQD.Append("insert or ignore into XXFP_MX ("+destColumns2+") select "+orgColumns2+" from sk_db.XXFP_XHQD a,sk_db.XXFP b ");
			sqlXXFP_XHQD.Append("where a.FPDM = b.FPDM and AddPrefixFun(a.FPHM) = AddPrefixFun(b.FPHM) and a.FPZL=b.FPZL and b.QDBZ = 1 and b.KPRQ >= @startDate and b.KPRQ <= @endDate ;");

			 string selectNum="select count(*) as count from XXFP where KPRQ > @startDate and KPRQ <= @endDate ";
			string fpKPRQ="select min(KPRQ) as start from XXFP where KPRQ >= @startDate";

			// Attach and detach are kept as separate strings and wrapped around the list script
			// for each range inside the loop.
			string attchDb=string.Format("ATTACH DATABASE '{0}' as sk_db key '"+ DB_password + "';", path.Replace("'", "''"));
			string detachDb="DETACH DATABASE 'sk_db';";

			//数据库路径
			string dbFile = System.Windows.Forms.Application.StartupPath + "\\collection2.db";
			string databasePath = System.Windows.Forms.Application.StartupPath + "\\cc3268.dll";
			var dbConnection = "Data Source=" + dbFile;
			var fpConnection = "Data Source=" + databasePath+ EN_password;
			string fpRQ = "2014-01-01 00:00:00";
			string fpSJ = "2020-11-30 23:59:59";
			Hashtable selectParams = new Hashtable();
			selectParams.Add("startDate", fpRQ);
			selectParams.Add("endDate", fpSJ);
			SQLiteConnection con = null;
			// ZFParameters stays empty here, so the loop below binds no parameters to the command.
			Hashtable ZFParameters = new Hashtable();
			Hashtable rows = new Hashtable();
			
			int FPDataCount = 0;
			Hashtable row = SqliteBase.findOne(fpConnection, selectNum, selectParams);
			if (row != null && row.Contains("count"))
			{
				FPDataCount = Convert.ToInt32(row["count"]);
			}
			row = SqliteBase.findOne(fpConnection, fpKPRQ, selectParams);
			if (row != null && row.Contains("start"))
			{
				fpRQ = row["start"].ToString();
			}
			Console.WriteLine("总数："+FPDataCount);
			Console.WriteLine("最小开票日期："+fpRQ);
			List<string> sqlLimits = getDates(FPDataCount,fpRQ,fpSJ);
			int count=0;
			Console.WriteLine("开始时间：{0}",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			foreach(string batch in sqlLimits){
				String[] dates=batch.Split('_');
				string startDate=dates[0];
				string endDate=dates[1];
				selectParams.Clear();
				selectParams.Add("startDate", startDate);
				selectParams.Add("endDate", endDate);
				// The range bounds act through b.KPRQ, so each call copies only list rows of
				// headers dated inside the current range.
				count=count+SqliteBase.executeSQL(dbConnection, attchDb + sqlXXFP_XHQD.ToString() + detachDb, selectParams);
				Console.WriteLine( "受影响的行:{0}" ,count);
			}
			Console.WriteLine("结束时间：{0}",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			try
			{
				con = new SQLiteConnection(fpConnection);
				SQLiteCommand command = new SQLiteCommand();
				command.Connection = con;
				command.CommandText = selectNum;
				if (ZFParameters != null)
				{
					foreach (string key in ZFParameters.Keys)
					{
						command.Parameters.AddWithValue(key, ZFParameters[key]);
					}
				}
				// using(con) closes and disposes the connection when the read ends or throws.
				using (con)
				{
					con.Open();
					SQLiteDataReader reader = command.ExecuteReader();
					while (reader.Read())
					{
						// Each column of each row is stored under its name; count(*) yields a
						// single row, so each name is added only once.
						for (int i = 0; i < reader.FieldCount; i++)
						{
							string name = reader.GetName(i);
							if (name != null)
							{
								rows.Add(name, reader[name]);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any failure while opening or reading is written to the console and not rethrown.
				Console.WriteLine("查询数据出错！！！" + e.Message);
			}
		}

		/// <summary>
		/// Splits the span from startDate to endDate into whole-month ranges, one per 3000 counted
		/// rows, and returns each as a start_end string used for the SQL bounds.
		/// </summary>
		private static List<string> getDates(int count,String startDate,String endDate){
			List<string> list=new List<string>();
			int batchSize=3000;
			DateTime start= Convert.ToDateTime(startDate);
			DateTime end=Convert.ToDateTime(endDate);
			// The month count ignores days, so 2014-01-31 to 2014-02-01 counts as 1.
			int months=(end.Year-start.Year)*12+(end.Month-start.Month);
			// This is integer division, so 2999 rows give 0, which is raised to a single range
			// covering everything.
			int batches=count/batchSize;
			if (batches < 1) batches = 1;
			// The step is whole months per batch. With count 9000 there are 3 batches, so step = 82/3
			// = 27.
			int step=months/batches;
			// At least one month a step: with more batches than months step would be 0, every range
			// would end on the first day and the rest would not be copied.
			if (step < 1) step = 1;
			for ( int i=1;i<=batches;i++)
			{					
				Console.WriteLine(startDate);
				// Each cut is measured from the original start rather than from the previous cut,
				// so rounding never builds up across ranges.
				DateTime nextMonth=start.AddMonths(step*i);
				// The cut is clamped to end. When the following step would pass end, or this is
				// the last range, this range runs to end so no tail is left. In the example, the
				// ranges close at start+27, start+54 and then end.
				if(nextMonth>end || i==batches){
					nextMonth=end;
					}else if(start.AddMonths(step*(i+1))>end){
						nextMonth=end;
					}
				// The end bound is set to 23:59:59 so the whole cut day is included.
				string endDate2=nextMonth.ToString("yyyy-MM-dd 23:59:59");
				Console.WriteLine(endDate2);
				list.Add(startDate+"_"+endDate2);
				Console.WriteLine("==============");
				// The next range starts at midnight on the day after the cut, so inclusive bounds
				// never share a day; in the example, the second range starts one day after start
				// plus 27 months.
				startDate=nextMonth.AddDays(1).ToString("yyyy-MM-dd 00:00:00");
			}
			// The list holds exactly batches entries, one added per pass of the loop.
			return list;
		}


public static void createData()
{
		}
	}
}
