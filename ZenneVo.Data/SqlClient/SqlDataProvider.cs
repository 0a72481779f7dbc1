using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

using ZenneVo.Provider;

namespace ZenneVo.Data.SqlClient
{
	/// <summary>
	/// Поставщик доступа к данным MS SQL Server.
	/// </summary>
	public class SqlDataProvider : DataProvider
	{
      /// <summary>
      /// One connection and one transaction are shared by all calls on this instance. transLevel_
      /// counts nested BeginTransaction calls, so only the outermost commit actually commits.
      /// </summary>
      private SqlConnection conn_ = null;
      private SqlTransaction trans_ = null;
      private int transLevel_ = 0;

		#region Контекст

		/// <summary>
		/// Инициализирует новый экземпляр.
		/// </summary>
		public SqlDataProvider()
		{
		}

		#endregion

      #region Загрузка и выгрузка данных

      /// <summary>
      /// Выполняет запрос DataAdapter.Fill.
      /// </summary>
      /// <param name="proc">Описание хранимой процедуры.</param>
      /// <param name="factory">Фабрикатор заполнения какого-либо объекта данными.</param>
      /// <param name="results">Целевой объект для заполнения объектами</param>
      public override void Execute(Procedure proc, IDataFactory factory, IList results)
      {
         // Every execute runs inside BeginTransaction/CommitTransaction. When an outer
         // BeginTransaction is already active, this call joins that transaction instead of
         // committing on its own.
         try
         {
            this.BeginTransaction();

            using (SqlCommand cmd = new SqlCommand(proc.Name, conn_))
            {
               cmd.CommandType = CommandType.StoredProcedure;
               // SQL Server rejects a command on a connection with a pending local transaction
               // unless the command is enlisted in it.
               cmd.Transaction = trans_;

               for (int i = 0; i < proc.Parameters.Count; i++)
               {
                  this.AddParameter(cmd, proc.Parameters[i]);
               }

               if (conn_.State != ConnectionState.Open)
               {
                  conn_.Open();
               }


               // Объект IDataReader гарантирует передачу однонаправленных
               // данных (forward read only), кроме того его методы неплохо
               // преобразуют типовые значения в дан. провайдера в .Net Framework
               // Type. 
               //
               // Преимущества использования IDataReader перед DataTable в 
               // том, что нет необходимости сохранять копии данных для обмена 
               // между объектным уровнем объекта объекта и уровнем данных. 
               // А так же отсутствует необходимость "обслуживать" состояние
               // данных в DataTable.
               using (SqlDataReader reader = cmd.ExecuteReader())
               {
                  while (reader.Read())
                  {
                     factory.CreateItem(results, reader);
                  }
               }

               // Output parameter values are only available after the reader is closed, so this
               // must stay after the reader's using block.
               this.FillOutputParameters(cmd, proc);
            }

            this.CommitTransaction();
         }
         catch (Exception ex)
         {
            // Any failure rolls back the whole transaction, including work done by an enclosing
            // caller.
            this.RollbackTransaction();
            throw ex;
         }
      }
      /// <summary>
      /// Выполняет запрос Command.ExecuteNonQuery.
      /// </summary>
      /// <param name="proc">Описание хранимой процедуры.</param>
      /// <returns>Кол-во обработанных записей.</returns>
      public override int ExecuteNonQuery(Procedure proc)
      {
         int result = 0;
         try
         {
            this.BeginTransaction();

            using (SqlCommand cmd = new SqlCommand(proc.Name, conn_))
            {
               cmd.CommandType = CommandType.StoredProcedure;
               cmd.Transaction = trans_;

               for (int i = 0; i < proc.Parameters.Count; i++)
               {
                  this.AddParameter(cmd, proc.Parameters[i]);
               }

               if (conn_.State != ConnectionState.Open)
               {
                  conn_.Open();
               }

               result = cmd.ExecuteNonQuery();

               // Считывание значения выходных параметров. 
               // В методах IDbCommand можно обращаться к ним как 
               // IDataParameter.
               this.FillOutputParameters(cmd, proc);
            }

            this.CommitTransaction();

            return result;
         }
         catch (Exception ex)
         {
            this.RollbackTransaction();
            throw ex;
         }
      }
      /// <summary>
      /// Выполняет запрос Command.ExecuteNonQuery (сырой запрос).
      /// </summary>
      /// <param name="scriptText">Текст запроса.</param>
      /// <returns>Кол-во обработанных записей.</returns>
      public override int ExecuteNonQuery(string scriptText)
      {
         // Обработка текста запроса
         scriptText = scriptText.Replace("\r\n", "     ");
         // Line breaks become five spaces and tabs three, so a GO on its own line turns into "
         // GO     ", which the regex below splits on. Example: "A\r\nGO\r\nB" becomes "A     GO
         // B" and splits into "A  " and "B".
         scriptText = scriptText.Replace("\t", "   ");
         scriptText = scriptText.Trim();

         // Из скрипта надо удалить лишние команды GO
         if (scriptText.EndsWith("   GO"))
         {
            // A trailing GO has no line break after it, so the regex would not match it. The two
            // characters "GO" are cut off here, leaving only trailing spaces.
            scriptText = scriptText.Substring(0, scriptText.Length-2);
         }

         // Разбиение скрипта на команды с помощью регул. выражения
         string[] cmdText;
         // IgnoreCase also splits on "go" and "Go".
         Regex goRegEx = new Regex(@"   GO     ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
         cmdText = goRegEx.Split(scriptText);

         try
         {
            int result = 0;

            this.BeginTransaction();
            using (SqlCommand cmd = new SqlCommand())
            {
               // Передача команды транзакции
               cmd.Connection =  conn_;
               cmd.Transaction = trans_;

               // Исполнение скрипта
               foreach(string script in cmdText)
               {
                  if (script.Length > 0)
                  {
                     cmd.CommandText = script; 
                     cmd.CommandType = CommandType.Text;

                     // The result is the sum of affected-row counts over all batches. They all run
                     // in one transaction, so a failing batch rolls back the earlier ones.
                     result += cmd.ExecuteNonQuery();
                  }
               }
            }

            this.CommitTransaction();

            return result;
         }
         catch (Exception ex)
         {
            this.RollbackTransaction();
            throw ex;
         }
      }
      /// <summary>
      /// Выполняет запрос Command.ExecuteScalar (сырой запрос).
      /// </summary>
      /// <param name="scriptText">Текст запроса.</param>
      /// <returns>Результат.</returns>
      public override object ExecuteScalar(string scriptText)
      {
         // Обработка текста запроса
         scriptText = scriptText.Replace("\r\n", "     ");
         scriptText = scriptText.Replace("\t", "   ");
         scriptText = scriptText.Trim();

         // Из скрипта надо удалить лишние команды GO
         if (scriptText.EndsWith("   GO"))
         {
            scriptText = scriptText.Substring(0, scriptText.Length-2);
         }

         // Разбиение скрипта на команды с помощью регул. выражения
         string[] cmdText;
         Regex goRegEx = new Regex(@"   GO     ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
         cmdText = goRegEx.Split(scriptText);

         try
         {
            // If no batch runs, a boxed 0 is returned; otherwise the value from the last batch
            // wins.
            object result = 0;

            this.BeginTransaction();
            using (SqlCommand cmd = new SqlCommand())
            {
               // Передача команды транзакции
               cmd.Connection =  conn_;
               cmd.Transaction = trans_;

               // Исполнение скрипта
               foreach(string script in cmdText)
               {
                  if (script.Length > 0)
                  {
                     cmd.CommandText = script; 
                     cmd.CommandType = CommandType.Text;

                     result = cmd.ExecuteScalar();
                  }
               }
            }

            this.CommitTransaction();

            return result;
         }
         catch (Exception ex)
         {
            this.RollbackTransaction();
            throw ex;
         }
      }

      #endregion

      #region Транзакции

      /// <summary>
      /// Стартует транзакцию
      /// </summary>
      public override void BeginTransaction()
      {
         // The connection is created lazily and discarded after the outermost commit or after any
         // rollback.
         if (conn_ == null)
         {
            conn_ = new SqlConnection(this.ConnectionString);
         }

         try
         {
            if (trans_ == null)
            {
               if (conn_.State == ConnectionState.Closed)
               {
                  conn_.Open();
               }

               trans_ = conn_.BeginTransaction();
            }

            // Level 1 is the outermost scope. For example, three nested begins leave it at 3, and
            // three commits are needed.
            transLevel_ = System.Math.Max(1, transLevel_+1);
         }
         catch (Exception ex)
         {
            // A failure here discards the connection, the transaction and the nesting level, even
            // if an outer scope had already begun.
            conn_.Dispose();
            conn_ = null;
            
            if (trans_ != null)
            {
               trans_.Dispose();
               trans_ = null;
            }
            transLevel_ = 0;

            throw ex;
         }
      }
      /// <summary>
      /// Фиксирует транзакцию.
      /// </summary>
      public override void CommitTransaction()
      {
         // Only the commit that brings the level to zero commits and releases the connection;
         // inner commits just decrement.
         transLevel_ = System.Math.Max(0, transLevel_-1);

         if (transLevel_ <= 0)
         {
            try
            {
               if (trans_ != null)
               {
                  trans_.Commit();
               }
            }
            finally
            {
               // Released in finally, so a failed Commit still leaves the provider ready for a
               // fresh BeginTransaction.
               if (trans_ != null)
               {
                  trans_.Dispose();
                  trans_ = null;
               }
               if (conn_ != null)
               {
                  conn_.Dispose();
                  conn_ = null;
               }
            }
         }
      }
      /// <summary>
      /// Откатывает транзакцию.
      /// </summary>
      public override void RollbackTransaction()
      {
         try
         {
            // Unlike Commit, a rollback at any depth ends the whole transaction and closes the
            // connection.
            transLevel_ = System.Math.Max(0, transLevel_-1);

            if (trans_ != null)
            {
               trans_.Rollback();
            }
         }
         finally
         {
            if (trans_ != null)
            {
               trans_.Dispose();
               trans_ = null;
            }
            if (conn_ != null)
            {
               conn_.Dispose();
               conn_ = null;
            }
         }

      }

      #endregion

		#region Конфигурация параметров

		/// <summary>
		/// Форматирует имя параметра.
		/// </summary>
		/// <param name="raw">Имя параметра</param>
		/// <returns>Форматированное имя параметра.</returns>
      protected override string FormatParameterName(string raw)
		{
         // Examples: " id " becomes "@id", "@id" stays "@id", and null stays null.
         if (raw == null)
         {
            return null;
         }

         string temp = raw.Trim();
			if (!temp.StartsWith("@"))
			{
				return "@"+temp;
			}
			return temp;
		}

		#endregion

		#region Освобождение ресурсов

      /// <summary>
      /// освобождает экземпляра.
      /// </summary>
      /// <param name="disposing">
      /// **true** чтобы освободить управляемые и неуправляемые ресурсов;
      /// **false** чтобы освободить только неуправляемые ресурсы.
      /// </param>
      protected override void Dispose(bool disposing)
      {
         if (!this.IsDisposed)
         {
            if (disposing)
            {
               // Освобождение других ресурсов 
               if (trans_ != null)
               {
                  trans_.Dispose();
               }

               if (conn_ != null)
               {
                  conn_.Dispose();
               }
            }
         }
         base.Dispose(disposing);
      }

      #endregion
	}
}
