/*
 * Static helpers run SQL against SQLite through a connection string, opening and closing a new
 * connection on every call. Hashtable keys become command parameter names and values become their
 * values. Query results come back as a list of Hashtables keyed by column name, as one Hashtable,
 * or as a DataTable. Most methods catch errors, log them or show a message box, and signal failure
 * with null or -1. The two writing methods take the same lock, so they never run at once in this
 * process; the reading methods take no lock.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Data.Common;
using System.Linq;


namespace debugg
{
    /// <summary>
    /// sqlite数据库基础类
    /// </summary>
    class SqliteBase
    {

        #region 查询list方法

        /// <summary>
        /// 无条件查询
        /// </summary>
        /// <param name="ds">数据库连接语句</param>
        /// <param name="sql">sql语句</param>
        /// <returns></returns>
        public static List<Hashtable> findList(string ds, string sql)
        {
            return findList(ds, sql, null, null, null);
        }

        /// <summary>
        /// 有有查询条件
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="sql"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static List<Hashtable> findList(string ds, string sql, Hashtable condition)
        {
            return findList(ds, sql, condition, null, null);
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="sql"></param>
        /// <param name="condition"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public static List<Hashtable> findList(string ds, string sql, Hashtable condition, string orderBy)
        {
            return findList(ds, sql, condition, orderBy, null);
        }

        /// <summary>
        /// 查询 list
        /// </summary>
        /// <param name="ds">数据库连接信息</param>
        /// <param name="sql">sql语句</param>
        /// <param name="condition">sql参数值，只需要提供参数名，和参数值类型，该方法会自动增加参数</param>
        /// <param name="orderBy">可以为空</param>
        /// <param name="limit">可以为空</param>
        /// <returns></returns>
        public static List<Hashtable> findList(string ds, string sql, Hashtable condition, string orderBy, string limit)
        {
            // A null or empty statement returns null. Any later error is written to the console
            // and returns null too, not the rows read so far.
            if (sql == null || sql.Equals(string.Empty)) return null;
            // Null ordering and limit clauses become empty, so the text only gains trailing
            // spaces.
            if (orderBy == null) orderBy = "";
            if (limit == null) limit = "";
            List<Hashtable> resultList = new List<Hashtable>();
            try
            {
                SQLiteConnection conn = new SQLiteConnection(ds);
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = conn;
                // Clauses are joined with spaces; "select * from t", "order by id" and "limit 10"
                // give "select * from t order by id limit 10".
                cmd.CommandText = sql + " " + orderBy + " " + limit;
                //增加参数
                if (condition!=null)
                {
                    // Each key must be a string that matches a placeholder in the SQL, such as
                    // "@id". A key of another type fails the cast, and the outer catch then
                    // returns null.
                    foreach (String key in condition.Keys)
                    {
                        cmd.Parameters.AddWithValue(key, condition[key]);
                    }
                }
                using (conn)
                using (cmd)
                {
                    conn.Open();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        Hashtable row = new Hashtable();
                        // Each row gets its own Hashtable, keyed by column name and holding the
                        // column value as the reader returns it.
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            String key = null;
                            try
                            {
                                key = reader.GetName(i);
                                // If two result columns share a name, Add throws for the second
                                // one; the inner catch logs it, and the row keeps the first value.
                                row.Add(key, reader[key]);
                            }
                            catch 
                            {
                                Console.WriteLine(key + "：" + reader[key]);
                            }

                        }
                        resultList.Add(row);
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("查询数据出错！！！");
                // The caller gets null rather than a partial list, so it cannot tell an error
                // apart from an empty or null statement.
                resultList = null;
            }
            return resultList;
        }


        /// <summary>
        /// 查询一条数据
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static Hashtable findOne(string ds, string sql)
        {
            return findOne(ds, sql, null);
        }

        /// <summary>
        /// 查询一条数据
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="sql"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static Hashtable findOne(string ds, string sql, Hashtable condition)
        {
            // Unlike findList, an empty statement gives null here, but a failed query gives a
            // Hashtable.
            if (sql == null || sql.Equals(string.Empty)) return null;

            SQLiteConnection conn = null;
            Hashtable result = new Hashtable();
            try
            {
                conn = new SQLiteConnection(ds);
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                //增加参数
                if (condition != null)
                {
                    foreach (String key in condition.Keys)
                    {
                        cmd.Parameters.AddWithValue(key, condition[key]);
                    }
                }
                using (conn)
                using (cmd)
                {
                    conn.Open();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            String key = reader.GetName(i);
                            if (key != null)
                            {
                                // Columns are added to the single result table keyed by name; a
                                // null name is skipped.
                                result.Add(key, reader[key]);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // After an error the Hashtable is still returned, holding whatever columns were
                // added before the failure.
                Console.WriteLine("查询数据出错！！！");
            }
            return result;
        }
        #endregion


        #region 执行SQL方法

        /// <summary>
        /// 执行sql操作，非查询，一般用来创建表，执行修改删除
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static int executeSQL(string ds, string sql)
        {
            return executeSQL(ds, sql, null);
        }

        /// <summary>
        /// Lock shared by executeSQL and execute, so two writes from this process never overlap.
        /// </summary>
        private static readonly object sync_obj = new object();

        /// <summary>
        /// 执行sql操作，非查询，一般用来创建表，执行修改删除
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static int executeSQL(string ds, string sql, Hashtable condition)
        {
            //该方法使用了锁，所以业务上不需要额外使用锁解决线程安全问题
            lock (sync_obj)
            {
                // Registers the functions in SqliteFun before each statement, so SQL run here can
                // call them.
                SQLiteFunction.RegisterFunction(typeof(SqliteFun));
                SQLiteConnection conn = null;
                try
                {
                    conn = new SQLiteConnection(ds);
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = conn;
                    cmd.CommandText = sql;
                    //增加参数
                    if (condition != null)
                    {
                        foreach (String key in condition.Keys)
                        {
                            cmd.Parameters.AddWithValue(key, condition[key]);
                        }
                    }
                    using (conn)
                    {
                        conn.Open();
                        // Returns the affected row count from ExecuteNonQuery, and leaving the
                        // lock on return releases it.
                        return cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    // Errors are shown to the user in a message box and also logged, then -1 is
                    // returned.
                    MessageBox.Show(e.Message);
                    Console.WriteLine("执行SQL出错！！！");
              
                }
                return -1;
            }
        }


        /// <summary>
        /// 批量执行sql操作，一般是 insert或者update
        /// </summary>
        /// <param name="paramList">List(Hashtable)   每一行是一条数据  key-value</param>
        /// <param name="sql">  insert into table(col1,col2) values (@col1 , @col2) </param>
        /// <param name="ds">数据库连接配置信息</param>
        /// <returns>返回成功插入的条数</returns>
        public static int execute(string ds, string sql, List<Hashtable> paramList)
        {
            SQLiteConnection conn = null;
            int result = 0;
            lock (sync_obj)
            {
                try
                {
                    //指定文件名

                    conn = new SQLiteConnection(ds);

                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = conn;
                    cmd.CommandText = sql;
                    // An empty list opens no connection and returns 0.
                    if (paramList.Count > 0)
                    {
                        using (conn)
                        {
                            conn.Open();
                            // All rows run in one transaction, so they are committed together.
                            DbTransaction transaction = conn.BeginTransaction();
                            using (transaction)
                            {
                                for (int i = 0; i < paramList.Count(); i++)
                                {
                                    //设置参数
                                    Hashtable parameters = paramList[i];
                                    // The same command is reused for every row, so the previous
                                    // row's parameters are cleared before the new ones are bound.
                                    cmd.Parameters.Clear();
                                    foreach (String key in parameters.Keys)
                                    {
                                        cmd.Parameters.AddWithValue(key, parameters[key]);
                                    }
                                    int rows = cmd.ExecuteNonQuery();
                                    // Only rows that changed something are counted; for three maps
                                    // where the second updates nothing, the result is 2.
                                    if (rows > 0)
                                    {
                                        result++;
                                    }
                                }
                                // If any row throws, Commit is never reached. Disposing the
                                // uncommitted transaction rolls back the earlier rows, and the
                                // catch then returns -1.
                                transaction.Commit();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A null list also ends up here, because reading Count throws, so the result
                    // is -1.
                    result = -1;
                    Console.WriteLine("执行SQL出错！！！");
                }
            }
            return result;
        }
        #endregion

        #region 其他方法



        /// <summary>
        /// 查询多条数据,返回表格 
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="sql"></param>
        /// <param name="conditionMap"></param>
        /// <returns></returns>
        public static DataTable findAllData(string ds, string sql, Hashtable conditionMap, string order)
        {
            // This overload catches nothing, so connection, SQL and parameter errors reach the
            // caller.
            DataSet dataSet = new DataSet();
            using (SQLiteConnection conn = new SQLiteConnection(ds))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                // conditionMap must not be null, since a foreach over a null map throws.
                foreach (string keyStr in conditionMap.Keys)
                {
                    cmd.Parameters.AddWithValue(keyStr, conditionMap[keyStr]);
                }
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                adapter.Fill(dataSet);
                // Only the first result set is returned.
                return dataSet.Tables[0];
            }
        }

        /// <summary>
        /// Runs SQL without parameters; on error it shows the message box and returns null.
        /// </summary>
        public static DataTable findAllData(string ds, string sql)
        {
            try
            {
                DataSet dataSet = new DataSet();
                using (SQLiteConnection conn = new SQLiteConnection(ds))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    adapter.Fill(dataSet);
                    return dataSet.Tables[0];
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }
        #endregion



    }
}
