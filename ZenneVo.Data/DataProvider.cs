using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Specialized;

using ZenneVo.Provider;

namespace ZenneVo.Data
{
   /// <summary>
   /// Базовый класс для поставщиков доступа к данным.
   /// </summary>
   public abstract class DataProvider : ProviderBase
   {
      /// <summary>
      /// Name stays empty until Initialize runs.
      /// </summary>
      private string name_ = string.Empty;
      /// <summary>
      /// Stays empty when neither the setter nor the configuration supplies a connection string.
      /// </summary>
      private string connectionString_ = string.Empty;

      #region Контекст

      /// <summary>
      /// Инициализирует новый экземпляр.
      /// </summary>
      public DataProvider()
      {
      }

      #endregion

      #region Свойства объекта

      /// <summary>
      /// Возвращает или задает строку подключения.
      /// </summary>
      public string ConnectionString
      {
         get
         {
            return connectionString_;
         }
         set
         {
            // Any value is accepted here, including null. A later Initialize replaces it only with
            // a non-blank configured value.
            connectionString_ = value;
         }
      }
      /// <summary>
      /// Возвращает уникальное имя поставщика.
      /// </summary>
      public override string Name
      {
         get
         {
            return name_;
         }
      }
      /// <summary>
      /// Инициализирует конфигурацию поставщика.
      /// </summary>
      /// <param name="name">Имя поставщика</param>
      /// <param name="configValue">Конфигурация поставщика.</param>
      public override void Initialize(string name, NameValueCollection configValue)
      {
         // The name is taken as given, with no check for null or empty.
         name_ = name;

         // configValue must not be null, or the indexer throws NullReferenceException.
         string conn = configValue["connectionString"];
         // A missing or whitespace-only key leaves the current value alone, whether that is empty
         // or was set through the property.
         if (conn != null && conn.Trim().Length > 0)
         {
            // Surrounding blanks are dropped, so "  Server=x;  " is stored as "Server=x;".
            connectionString_ = conn.Trim();
         }
      }

      #endregion

      #region Загрузка и выгрузка данных

      /// <summary>
      /// Выполняет запрос DataAdapter.Fill.
      /// </summary>
      /// <param name="proc">Описание хранимой процедуры.</param>
      /// <param name="factory">Фабрикатор заполнения какого-либо объекта данными.</param>
      /// <param name="results">Целевой объект для заполнения объектами</param>
      public abstract void Execute(Procedure proc, IDataFactory factory, IList results);
      /// <summary>
      /// Выполняет запрос Command.ExecuteNonQuery.
      /// </summary>
      /// <param name="proc">Описание хранимой процедуры.</param>
      /// <returns>Кол-во обработанных записей.</returns>
      public abstract int ExecuteNonQuery(Procedure proc);
      /// <summary>
      /// Выполняет запрос Command.ExecuteNonQuery (сырой запрос).
      /// </summary>
      /// <param name="scriptText">Текст запроса.</param>
      /// <returns>Кол-во обработанных записей.</returns>
      public abstract int ExecuteNonQuery(string scriptText);
      /// <summary>
      /// Выполняет запрос Command.ExecuteScalar (сырой запрос).
      /// </summary>
      /// <param name="scriptText">Текст запроса.</param>
      /// <returns>Результат.</returns>
      public abstract object ExecuteScalar(string scriptText);

      /// <summary>
      /// Добавляет параметр к команде.
      /// </summary>
      /// <param name="cmd">Команда</param>
      /// <param name="prm">Параметр</param>
      public virtual IDbDataParameter AddParameter(IDbCommand cmd, Parameter prm)
      {
         // Чтобы корректно передать в провайдер размер параметра надо взять метод
         // IDbCommand.CreateParameter, а потом допоставить параметров.

         IDbDataParameter iPrm = cmd.CreateParameter(); 

         //
         // Размер, направление и тип параметра
         //

         if (prm.Size > 0)
         {
            // Zero or a negative size leaves the provider's default size.
            iPrm.Size = prm.Size;
         }

         // ParameterDirection has no member equal to 0, so 0 means "not set" and the provider
         // default, Input, is kept.
         if (prm.Direction != 0)
         {
            iPrm.Direction = prm.Direction;
         }

         this.SetParameterName(iPrm, prm);
         // The type must be set before the value, because SetParameterValue switches on
         // iPrm.DbType rather than on prm.Type.
         this.SetParameterType(iPrm, prm);

         //
         // Значение параметра
         //
         if (prm.Direction != ParameterDirection.Output && 
             prm.Direction != ParameterDirection.ReturnValue)
         {
            // Output and ReturnValue parameters get no value. Input, InputOutput and an unset
            // direction (0) are all given one.
            this.SetParameterValue(iPrm, prm);
         }

         // The parameter is added only after it is fully configured. It is returned so the caller
         // can read output values from it after execution.
         cmd.Parameters.Add(iPrm);

         return iPrm;
      }
      /// <summary>
      /// Форматирует имя параметра.
      /// </summary>
      /// <param name="raw">Имя параметра</param>
      /// <returns>Форматированное имя параметра.</returns>
      protected virtual string FormatParameterName(string raw)
      {
         // Both SetParameterName and FillOutputParameter use this method. An override changes both
         // the name that is written and the name that is looked up, so the two stay in step.
         return raw;
      }
      /// <summary>
      /// Устанавливает имя параметра.
      /// </summary>
      /// <param name="iPrm">Объект параметра</param>
      /// <param name="prm">Параметр</param>
      protected virtual void SetParameterName(IDbDataParameter iPrm, Parameter prm)
      {
         // An override that skips FormatParameterName must produce the same name
         // FillOutputParameter looks for, or output values are never read back.
         iPrm.ParameterName = this.FormatParameterName(prm.Name);
      }
      /// <summary>
      /// Задает тип параметра.
      /// </summary>
      /// <param name="iPrm">Параметр</param>
      /// <param name="prm">Свойства параметра.</param>
      protected virtual void SetParameterType(IDbDataParameter iPrm, Parameter prm)
      {
         iPrm.DbType = prm.Type;
      }
      /// <summary>
      /// Устанавливает значение параметра.
      /// </summary>
      /// <param name="iPrm">Параметр</param>
      /// <param name="prm">Свойства параметра.</param>
      protected virtual void SetParameterValue(IDbDataParameter iPrm, Parameter prm)
      {
         // Быстрая инициализация 
         if (prm.Nullable && prm.Value == null)
         {
            // A nullable parameter with a null value becomes DBNull whatever its type, so none of
            // the sentinel rules below apply.
            iPrm.Value = DBNull.Value;
            return;
         }

         #region Инициализация параметра конкретного типа

         // AnsiString как DbType.Object не определен метод конвертации
         // AsBoolean не нужен, так как как оба варианта внутреннего представления
         // совпадают
         switch (iPrm.DbType)
         {
            #region AsDateTime

            // DateTime.MinValue counts as "unset" and is always sent as DBNull, even for
            // non-nullable parameters. It also matches the default used by GetDateTime, so an
            // unread NULL is written back as NULL.
            case DbType.DateTime:
               DateTime dateTime = DateTime.MinValue;
               if (prm.Value != null)
               {
                  // A non-DateTime value throws InvalidCastException here.
                  dateTime = (DateTime)prm.Value;
               }
               
               // Если выбрано значение в не инициализированное - пишем в базу 
               // NULL.
               if (dateTime.Equals(DateTime.MinValue))
               {
                  iPrm.Value = DBNull.Value;
               }
               else
               {
                  iPrm.Value = prm.Value;
               }

               break;

            #endregion

            #region AsString

            // For string types, null always becomes DBNull. An empty string becomes DBNull only
            // when the parameter is nullable.
            case DbType.String:
            case DbType.AnsiString:
            case DbType.AnsiStringFixedLength:
            case DbType.StringFixedLength:
               string s = string.Empty;
               if (prm.Value != null)
               {
                  // A non-string value throws InvalidCastException here.
                  s = (string)prm.Value;
               }

               if ((prm.Nullable && s.Length == 0) || (prm.Value == null))
               {
                  iPrm.Value = DBNull.Value;
               }
               else
               {
                  iPrm.Value = prm.Value;
               }

               break;

            #endregion

            #region AsInteger

            case DbType.Byte:
            case DbType.Int16:
            case DbType.Int32:
            case DbType.Int64:
            case DbType.SByte:
            case DbType.UInt16:
            case DbType.UInt32:
            case DbType.UInt64:
               // -1 is the "unset" sentinel and matches the default of GetInt32. A nullable
               // parameter therefore cannot carry a real -1: with Nullable, 5 is sent as 5 and -1
               // as DBNull, while a non-nullable -1 is sent as -1.
               long intValue = -1;

               if (prm.Value != null)
               {
                  // A UInt64 above Int64.MaxValue throws OverflowException. The converted value is
                  // used only for the sentinel test, and the original object is what gets sent.
                  intValue = Convert.ToInt64(prm.Value);
               }
               
               // Если значение не определено и тип может иметь null-значение
               // то параметру указывается DBNull.Value вместо указанного
               // значения.
               if ((prm.Nullable && intValue == -1) || 
                   (prm.Value == null))
               {
                  iPrm.Value = DBNull.Value;
               }
               else
               {
                  iPrm.Value = prm.Value;
               }
               break;

            #endregion

            #region AsFloat

            // Single and Decimal are not listed, so they fall through to default and get no NaN
            // handling.
            case DbType.Double:
            {
               double val = double.NaN;
               if (prm.Value != null)
               {
                  // Only a boxed double unboxes here. A boxed float, int or decimal throws
                  // InvalidCastException.
                  val = (double)prm.Value;
               }

               // Double.Equals treats NaN as equal to NaN, which the == operator does not. NaN is
               // always sent as DBNull, whether or not the parameter is nullable.
               if (val.Equals(double.NaN))
               {
                  iPrm.Value = DBNull.Value;
               }
               else
               {
                  iPrm.Value = val;
               }

               break;
            }

            #endregion

            #region AsGuid

            case DbType.Guid:
               Guid gd = Guid.Empty;
               if (prm.Value != null)
               {
                  gd = (Guid)prm.Value;
               }

               // Guid.Empty counts as "unset" and is always sent as DBNull, even for non-nullable
               // parameters. It matches the default of GetGuid.
               if (gd.Equals(Guid.Empty))
               {
                  iPrm.Value = DBNull.Value;
               }
               else
               {
                  iPrm.Value = prm.Value;
               }

               break;

            #endregion

            #region Остальное

            // Boolean, Decimal, binary and the other unlisted types get no sentinel mapping. Only
            // null is turned into DBNull.
            default:
               if (prm.Value == null)
               {
                  iPrm.Value = DBNull.Value;
               }
               else
               {
                  iPrm.Value = prm.Value;
               }

               break;

            #endregion
         }

         #endregion
      }
      /// <summary>
      /// Заполняет выходные параметры.
      /// </summary>
      /// <param name="cmd">Команда БД</param>
      /// <param name="proc">Детали процедуры</param>
      protected virtual void FillOutputParameters(IDbCommand cmd, Procedure proc)
      {
         for (int i = 0; i < proc.Parameters.Count; i++)
         {
            Parameter param = proc.Parameters[i];
            // Any direction other than Input is read back, including InputOutput, ReturnValue and
            // an unset 0.
            if (param.Direction != ParameterDirection.Input)
            {
               this.FillOutputParameter(cmd, param);
            }
         }
      }
      /// <summary>
      /// Заполняет выходные параметры.
      /// </summary>
      /// <param name="cmd">Команда БД</param>
      /// <param name="prm">Детали параметра</param>
      protected virtual void FillOutputParameter(IDbCommand cmd, Parameter prm)
      {
         string param = this.FormatParameterName(prm.Name);
         // A parameter that is not on the command is skipped silently, and prm keeps its old
         // value.
         if (cmd.Parameters.Contains(param))
         {
            IDataParameter iPrm = (IDataParameter)cmd.Parameters[param];
            // DBNull comes back as null rather than as a typed default.
            prm.Value = this.GetValue(iPrm.Value);
         }
      }

      #endregion

      #region Транзакции

      /// <summary>
      /// Стартует транзакцию.
      /// </summary>
      public abstract void BeginTransaction();
      /// <summary>
      /// Фиксирует транзакцию.
      /// </summary>
      public abstract void CommitTransaction();
      /// <summary>
      /// Откатывает транзакцию.
      /// </summary>
      public abstract void RollbackTransaction();

      #endregion

      #region Общие методы для загрузки данных из объектов с данными

      #region DataRecord

      /// <summary>
      /// Возвращает индекс поля в объекте данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <returns>Индекс поля, -1 - если поле не найдено.</returns>
      public int FieldIndex(IDataRecord record, string name)
      {
         // This is a linear, case-sensitive ordinal scan that returns the first match when column
         // names repeat. Every Get* call by name repeats the scan.
         for (int i = 0; i < record.FieldCount; i++)
         {
            if (record.GetName(i) == name)
            {
               return i;
            }
         }
         return -1;
      }
      /// <summary>
      /// Возвращает значение указанного столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными</param>
      /// <param name="name">Имя поля.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден.</exception>
      public object GetValue(IDataRecord record, string name)
      {
         return this.GetValue(record, name, false);
      }
      /// <summary>
      /// Возвращает значение указанного столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными</param>
      /// <param name="name">Имя поля.</param>
      /// <param name="ignoreErrors">Возращать null если столбец не найден.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден и ignoreErrors = false.</exception>
      public object GetValue(IDataRecord record, string name, bool ignoreErrors)
      {
         int iName= this.FieldIndex(record, name);
         if (iName < 0)
         {
            if (ignoreErrors)
            {
               // A missing column and a NULL column both give null here, so the caller cannot tell
               // them apart.
               return null;
            }

            throw new ArgumentOutOfRangeException(
               "name", name, "Field name does not exist.");
         }

         if (record[iName] == DBNull.Value)
         {
            return null;
         }

         return record[iName];
      }
      /// <summary>
      /// Возвращает значение поля.
      /// </summary>
      /// <param name="fieldValue">Значение поля.</param>
      /// <returns>Значение поля.</returns>
      public object GetValue(object fieldValue)
      {
         return this.GetValue(fieldValue, null);
      }
      /// <summary>
      /// Возвращает значение поля.
      /// </summary>
      /// <param name="fieldValue">Значение поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <returns>Значение поля или defaultValue - 
      /// если поле проинициализировано значением DBNull.</returns>
      public object GetValue(object fieldValue, object defaultValue)
      {
         // Only DBNull is replaced. A plain null passes through unchanged.
         if (fieldValue == DBNull.Value)
         {
            return defaultValue;
         }

         return fieldValue;
      }

      /// <summary>
      /// Возвращает строковое значение указанного столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден.</exception>
      public string GetString(IDataRecord record, string name)
      {
         // This overload defaults to an empty string, while GetString(object) defaults to null.
         return this.GetString(record, name, "", false);
      }
      /// <summary>
      /// Возвращает строковое значение указанного столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден.</exception>
      public string GetString(IDataRecord record, string name, string defaultValue)
      {
         return this.GetString(record, name, defaultValue, false);
      }
      /// <summary>
      /// Возвращает строковое значение указанного столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <param name="ignoreErrors">Возращать null если столбец не найден.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден и ignoreErrors = false.</exception>
      public string GetString(IDataRecord record, string name, string defaultValue, bool ignoreErrors)
      {
         int iName= this.FieldIndex(record, name);
         
         if (iName < 0)
         {
            if (ignoreErrors)
            {
               // A missing column yields defaultValue, not null.
               return defaultValue;
            }

            throw new ArgumentOutOfRangeException(
               "name", name, "Field name does not exist.");
         }

         if (record[iName] == DBNull.Value)
         {
            return defaultValue;
         }

         // Non-string columns are formatted by Convert.ToString, so numbers and dates follow the
         // current culture.
         return Convert.ToString(record[iName]);
      }
      /// <summary>
      /// Возвращает строковое значение поля.
      /// </summary>
      /// <returns>Значение поля.</returns>
      public string GetString(object fieldValue)
      {
         return this.GetString(fieldValue, null);
      }
      /// <summary>
      /// Возвращает строковое значение поля.
      /// </summary>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <returns>Значение поля или defaultValue - 
      /// если поле проинициализировано значением DBNull.</returns>
      public string GetString(object fieldValue, string defaultValue)
      {
         if (fieldValue == DBNull.Value)
         {
            return defaultValue;
         }

         // Convert.ToString turns a plain null into an empty string, while DBNull yields
         // defaultValue, which is null for the one-argument overload.
         return Convert.ToString(fieldValue);
      }

      /// <summary>
      /// Возвращает целое 32-битное (int, Int32) значение указанного столбца 
      /// объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден.</exception>
      public int GetInt32(IDataRecord record, string name)
      {
         // The default of -1 matches the integer sentinel in SetParameterValue. A NULL read this
         // way is written back as NULL through a nullable parameter.
         return this.GetInt32(record, name, -1, false);
      }
      /// <summary>
      /// Возвращает целое 32-битное (int, Int32) значение указанного столбца 
      /// объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден и ignoreErrors = false.</exception>
      public int GetInt32(IDataRecord record, string name, int defaultValue)
      {
         return this.GetInt32(record, name, defaultValue, false);
      }
      /// <summary>
      /// Возвращает целое 32-битное (int, Int32) значение указанного столбца 
      /// объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден и ignoreErrors = false.</exception>
      public int GetInt32(IDataRecord record, string name, int defaultValue, bool ignoreErrors)
      {
         int iName= this.FieldIndex(record, name);
         if (iName < 0)
         {
            if (ignoreErrors)
            {
               return defaultValue;
            }

            throw new ArgumentOutOfRangeException(
               "name", name, "Field name does not exist.");
         }

         if (record[iName] == DBNull.Value)
         {
            return defaultValue;
         }

         // A value outside Int32 range, such as a bigint of 3000000000, throws OverflowException.
         // A non-numeric string throws FormatException. Fractions round to even, so 2.5 becomes 2
         // and 3.5 becomes 4.
         return Convert.ToInt32(record[iName]);
      }
      /// <summary>
      /// Возвращает значение поля.
      /// </summary>
      /// <param name="fieldValue">Значение поля.</param>
      /// <returns>Значение поля.</returns>
      public int GetInt32(object fieldValue)
      {
         return this.GetInt32(fieldValue, -1);
      }
      /// <summary>
      /// Возвращает значение поля.
      /// </summary>
      /// <param name="fieldValue">Значение поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <returns>Значение поля или defaultValue - 
      /// если поле проинициализировано значением DBNull.</returns>
      public int GetInt32(object fieldValue, int defaultValue)
      {
         if (fieldValue == DBNull.Value)
         {
            return defaultValue;
         }

         // A plain null converts to 0, not to defaultValue. Only DBNull gives -1 through the
         // one-argument overload.
         return Convert.ToInt32(fieldValue);
      }

      /// <summary>
      /// Возвращает вещественное 64-битное (double, Double) значение указанного 
      /// столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден.</exception>
      public double GetDouble(IDataRecord record, string name)
      {
         // The NaN default is what SetParameterValue always maps back to DBNull.
         return this.GetDouble(record, name, double.NaN, false);
      }
      /// <summary>
      /// Возвращает вещественное 64-битное (double, Double) значение указанного 
      /// столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден и ignoreErrors = false.</exception>
      public double GetDouble(IDataRecord record, string name, int defaultValue)
      {
         // The int default is widened to double, so 5 becomes 5.0.
         return this.GetDouble(record, name, defaultValue, false);
      }
      /// <summary>
      /// Возвращает вещественное 64-битное (double, Double) значение указанного 
      /// столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден и ignoreErrors = false.</exception>
      public double GetDouble(IDataRecord record, string name, double defaultValue, bool ignoreErrors)
      {
         int iName= this.FieldIndex(record, name);
         if (iName < 0)
         {
            if (ignoreErrors)
            {
               return defaultValue;
            }

            throw new ArgumentOutOfRangeException(
               "name", name, "Field name does not exist.");
         }

         if (record[iName] == DBNull.Value)
         {
            return defaultValue;
         }

         // A non-numeric string throws FormatException. Strings are parsed with the current
         // culture.
         return Convert.ToDouble(record[iName]);
      }
      /// <summary>
      /// Возвращает значение поля.
      /// </summary>
      /// <param name="fieldValue">Значение поля.</param>
      /// <returns>Значение поля.</returns>
      public double GetDouble(object fieldValue)
      {
         return this.GetDouble(fieldValue, double.NaN);
      }
      /// <summary>
      /// Возвращает значение поля.
      /// </summary>
      /// <param name="fieldValue">Значение поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <returns>Значение поля или defaultValue - 
      /// если поле проинициализировано значением DBNull.</returns>
      public double GetDouble(object fieldValue, double defaultValue)
      {
         if (fieldValue == DBNull.Value)
         {
            return defaultValue;
         }

         // A plain null converts to 0.0, not to defaultValue.
         return Convert.ToDouble(fieldValue);
      }

      /// <summary>
      /// Возвращает объект DateTime указанного столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден.</exception>
      public DateTime GetDateTime(IDataRecord record, string name)
      {
         return this.GetDateTime(record, name, DateTime.MinValue, false);
      }
      /// <summary>
      /// Возвращает объект DateTime указанного столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден.</exception>
      public DateTime GetDateTime(IDataRecord record, string name, DateTime defaultValue)
      {
         return this.GetDateTime(record, name, defaultValue, false);
      }
      /// <summary>
      /// Возвращает объект DateTime указанного столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <param name="ignoreErrors">Возращать null если столбец не найден.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден и ignoreErrors = false.</exception>
      public DateTime GetDateTime(IDataRecord record, string name, DateTime defaultValue, bool ignoreErrors)
      {
         int iName= this.FieldIndex(record, name);
         
         if (iName < 0)
         {
            if (ignoreErrors)
            {
               return defaultValue;
            }

            throw new ArgumentOutOfRangeException(
               "name", name, "Field name does not exist.");
         }

         if (record[iName] == DBNull.Value)
         {
            return defaultValue;
         }

         // String columns are parsed with the current culture. An unparsable value throws
         // FormatException.
         return Convert.ToDateTime(record[iName]);
      }
      /// <summary>
      /// Возвращает значение поля.
      /// </summary>
      /// <param name="fieldValue">Значение поля.</param>
      /// <returns>Значение поля.</returns>
      public DateTime GetDateTime(object fieldValue)
      {
         return this.GetDateTime(fieldValue, DateTime.MinValue);
      }
      /// <summary>
      /// Возвращает значение поля.
      /// </summary>
      /// <param name="fieldValue">Значение поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <returns>Значение поля или defaultValue - 
      /// если поле проинициализировано значением DBNull.</returns>
      public DateTime GetDateTime(object fieldValue, DateTime defaultValue)
      {
         if (fieldValue == DBNull.Value)
         {
            return defaultValue;
         }

         // A plain null converts to DateTime.MinValue, which SetParameterValue also treats as
         // "unset".
         return Convert.ToDateTime(fieldValue);
      }

      /// <summary>
      /// Возвращает значение указанного столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден.</exception>
      public bool GetBoolean(IDataRecord record, string name, bool defaultValue)
      {
         // There is no overload without a default, so the caller always chooses the value used for
         // NULL.
         return this.GetBoolean(record, name, defaultValue, false);
      }
      /// <summary>
      /// Возвращает значение указанного столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <param name="ignoreErrors">Возращать null если столбец не найден.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден и ignoreErrors = false.</exception>
      public bool GetBoolean(IDataRecord record, string name, bool defaultValue, bool ignoreErrors)
      {
         int iName= this.FieldIndex(record, name);
         
         if (iName < 0)
         {
            if (ignoreErrors)
            {
               return defaultValue;
            }

            throw new ArgumentOutOfRangeException(
               "name", name, "Field name does not exist.");
         }

         if (record[iName] == DBNull.Value)
         {
            return defaultValue;
         }

         // Numbers map to true when non-zero. Strings must read "True" or "False" in any case,
         // otherwise FormatException is thrown.
         return Convert.ToBoolean(record[iName]);
      }
      /// <summary>
      /// Возвращает значение поля.
      /// </summary>
      /// <param name="fieldValue">Значение поля.</param>
      /// <returns>Значение поля.</returns>
      public bool GetBoolean(object fieldValue, bool defaultValue)
      {
         if (fieldValue == DBNull.Value)
         {
            return defaultValue;
         }

         // A plain null converts to false, not to defaultValue.
         return Convert.ToBoolean(fieldValue);
      }

      /// <summary>
      /// Возвращает значение указанного столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден.</exception>
      public Guid GetGuid(IDataRecord record, string name)
      {
         return this.GetGuid(record, name, Guid.Empty, false);
      }
      /// <summary>
      /// Возвращает значение указанного столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден.</exception>
      public Guid GetGuid(IDataRecord record, string name, Guid defaultValue)
      {
         return this.GetGuid(record, name, defaultValue, false);
      }
      /// <summary>
      /// Возвращает значение указанного столбца объекта данных.
      /// </summary>
      /// <param name="record">Объект с данными.</param>
      /// <param name="name">Имя поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <param name="ignoreErrors">Возращать null если столбец не найден.</param>
      /// <returns>Значение поля.</returns>
      /// <exception cref="ArgumentOutOfRangeException">
      /// Если столбец не найден и ignoreErrors = false.</exception>
      public Guid GetGuid(IDataRecord record, string name, Guid defaultValue, bool ignoreErrors)
      {
         int iName= this.FieldIndex(record, name);
         
         if (iName < 0)
         {
            if (ignoreErrors)
            {
               return defaultValue;
            }

            throw new ArgumentOutOfRangeException(
               "name", name, "Field name does not exist.");
         }

         if (record[iName] == DBNull.Value)
         {
            return defaultValue;
         }

         // This is a direct unbox with no conversion. A column holding a GUID as text or bytes
         // throws InvalidCastException.
         return (Guid)record[iName];
      }
      /// <summary>
      /// Возвращает значение поля.
      /// </summary>
      /// <param name="fieldValue">Значение поля.</param>
      /// <returns>Значение поля.</returns>
      public Guid GetGuid(object fieldValue)
      {
         return this.GetGuid(fieldValue, Guid.Empty);
      }
      /// <summary>
      /// Возвращает значение поля.
      /// </summary>
      /// <param name="fieldValue">Значение поля.</param>
      /// <param name="defaultValue">Значение по умолчанию.</param>
      /// <returns>Значение поля или defaultValue - 
      /// если поле проинициализировано значением DBNull.</returns>
      public Guid GetGuid(object fieldValue, Guid defaultValue)
      {
         if (fieldValue == DBNull.Value)
         {
            return defaultValue;
         }

         // Unboxing a plain null throws NullReferenceException. Only DBNull gets the default.
         return (Guid)fieldValue;
      }

      #endregion

      #endregion
   }
}
