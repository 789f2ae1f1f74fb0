/*
 * Performs common Jet database tasks through the DAO COM engine. These are compacting a file,
 * letting text and memo fields accept empty strings, marking a database replicable, creating an
 * encrypted database, writing a schema.ini for a CSV file, listing a table's fields, importing a
 * CSV file, making a replica and synchronising two replicas. Each public method builds its own
 * DBEngine, works through the first workspace and closes what it opened in a finally block, so
 * calls share no state. Failures inside the try are caught and reported as false, or as null for
 * the field lists, rather than thrown.
 */
using System;
using System.IO;
using System.Threading;

namespace Telsano.Data
{
	public class AwDao
	{
		//圧縮
		public bool CompactDatabase(string targetFileName)
		{
			// Works on copies in the same folder: the file is copied to a GUID-named temporary and
			// compacted three times. Only the final copy back overwrites the original.
			bool _return=true;

			//DaoDLL必要
			dao.DBEngine dao_dbEngine = new dao.DBEngineClass();
			
			//targetFileName は ファイルのフルパス
			//dbPath			ファイルの名前を含んだフルパス（\　を含む）
			//dbOnlyPath		ファイルのフォルダ

			string dbPath			= targetFileName;							//システムデータベースのフルパス
			string dbOnlyPath		= Path.GetDirectoryName(dbPath);			//システムデータベースのフォルダパス
			string dbTempPath1		= dbOnlyPath + "\\" + Guid.NewGuid().ToString()+".mdb";	//一時ファイル１のフルパス
			string dbTempPath2		= dbOnlyPath + "\\" + Guid.NewGuid().ToString()+".mdb";	//一時ファイル２のフルパス

			//システムファイルを一時ファイル１へコピー
			File.Copy(dbPath,dbTempPath1,true);
			// This first copy runs outside the try, so a missing or locked source throws to the
			// caller instead of returning false. The collection and the 100 ms pause let objects
			// released earlier be finalized before the next file step.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Thread.Sleep(100);

			//一時ファイル１を圧縮し、一時ファイル２出力
			try
			{
				// Each pass compacts temp1 into temp2 and moves temp2 back to temp1, so after
				// three passes temp1 holds the compacted copy and temp2 is gone.
				for(int i=0;i<3;i++)
				{
					//一時ファイル2がのこっていたら強制削除(圧縮できないからね)
					if(File.Exists(dbTempPath2))
					{
						// CompactDatabase needs a destination that does not exist yet, so any
						// leftover temp2 is removed first.
						File.Delete(dbTempPath2);
						GC.Collect();
						GC.WaitForPendingFinalizers();
					}

					//圧縮
					dao_dbEngine.CompactDatabase(dbTempPath1,dbTempPath2);

					//一時ファイル１を強制削除(上書きできないから)
					File.Delete(dbTempPath1);
					GC.Collect();
					GC.WaitForPendingFinalizers();
					Thread.Sleep(100);

					//一時ファイル２を一時ファイル１へリネーム
					File.Move(dbTempPath2,dbTempPath1);
					GC.Collect();
					GC.WaitForPendingFinalizers();
					Thread.Sleep(100);
				}

				//一時ファイル１をシステムファイルへ上書きコピー
				File.Copy(dbTempPath1,dbPath,true);
				GC.Collect();
				GC.WaitForPendingFinalizers();
				Thread.Sleep(100);
			}
			catch
			{
				_return = false;
			}
			finally
			{
				dao_dbEngine = null;
				// Both temporaries are removed whether or not compaction worked; File.Delete does
				// nothing for a path that no longer exists.
				File.Delete(dbTempPath1);
				File.Delete(dbTempPath2);
			}
			return _return;
		}

		//Access2000からACCES97へ落とせるように準備する
		public bool ConvertToAllowZeroLength(string targetFileName)
		{
			// Opens the file exclusively and sets AllowZeroLength on every Text and Memo field of
			// every table, system tables included. The first error stops the loops and returns
			// false.
			bool _return=true;

			dao.DBEngine	dao_dbEngine
								= new dao.DBEngineClass();
			dao.Workspace	dao_workspace
								= dao_dbEngine.Workspaces[0];
			dao.Database	dao_Database
								= null;
			try
			{
				dao_Database = dao_workspace.OpenDatabase(targetFileName, true);

				//テーブル数ループ
				for(int i=0;i<dao_Database.TableDefs.Count;i++)
				{
					//フィールド数ループ
					for(int k=0;k<dao_Database.TableDefs[i].Fields.Count;k++)
					{
						dao.Field dao_field=dao_Database.TableDefs[i].Fields[k];

						//文字と、メモの場合
						if(dao_field.Type==(short)dao.DataTypeEnum.dbText || dao_field.Type==(short)dao.DataTypeEnum.dbMemo)
						{
							dao_field.AllowZeroLength=true;
						}
					}
				}
			}
			catch
			{
				_return=false;
			}
			finally
			{
				if(dao_Database!=null)
				{
					dao_Database.Close();
				}
				dao_workspace.Close();
				dao_dbEngine=null;
			}
			return _return;
		}

		//レプリカ作成のためのデータベーステーブルへのプロパティー追加。
		public bool ConvertToDesignMAster(string targetFileName)
		{
			bool _return=true;

			dao.DBEngine	dao_dbEngine
								= new dao.DBEngineClass();
			dao.Workspace	dao_workspace
								= dao_dbEngine.Workspaces[0];
			dao.Database	dao_Database
								= null;
			try
			{
				dao_Database = dao_workspace.OpenDatabase(targetFileName, true);
				// Creates and appends a Boolean property named ReplicableBool, then sets it to
				// true. If the database already has that property, Append throws and the method
				// returns false.
				dao.Property dao_Property
					= dao_Database.CreateProperty("ReplicableBool",dao.DataTypeEnum.dbBoolean,true,false);
				dao_Database.Properties.Append(dao_Property);
				dao_Database.Properties["ReplicableBool"].Value=true;
			}
			catch
			{
				_return=false;
			}
			finally
			{
				if(dao_Database!=null)
				{
					dao_Database.Close();
				}
				dao_workspace.Close();
				dao_dbEngine=null;
			}
			return _return;
		}

		//ファイル名のデータベースファイルを作成します。
		//レプリカ作成のために、後からConvertToDesignMAsterします。
		public bool CreateDatabase(string fileName)
		{
			bool _return=true;

			//DaoDLL必要
			dao.DBEngine	Daoobj_dbEngine
								= new dao.DBEngineClass();
			dao.Workspace	Daoobj_workspace
								= Daoobj_dbEngine.Workspaces[0];
			try
			{
				//データベースファイルの作成
				string ConnectOption="";
				// Passed as the locale argument of CreateDatabase; dbEncrypt makes the new file
				// encrypted.
				ConnectOption=";LANGID=0x0409;CP=1252;COUNTRY=0";//英語版
				Daoobj_workspace.CreateDatabase(fileName,ConnectOption,dao.DatabaseTypeEnum.dbEncrypt);
			}
			catch
			{
				_return=false;
			}
			finally
			{
				Daoobj_workspace.Close();
				Daoobj_dbEngine=null;
			}
			return _return;
		}

		/// <summary>
		/// Writes a schema.ini into outputDirectlyPath that describes a CSV file with a header row,
		/// one column per field of dbTableName in field order. Any existing schema.ini is
		/// overwritten.
		/// </summary>
		public bool CreateSchemaIni(string dbFileName ,string dbTableName,string csvFileName,string outputDirectlyPath)
		{
			bool _return=true;

			//Daoの準備

			dao.DBEngine	Daoobj_dbEngine		= new dao.DBEngineClass();
			dao.Workspace	Daoobj_workspace	= null;
			dao.Database	Daoobj_Database		= null;
			dao.Recordset	Daoobj_Recordset	= null;

			//SchemasFile作成
			TextWriter	dbSchemas
				= new StreamWriter(outputDirectlyPath + "\\schema.ini",false);

			// The writer is opened before the try, so a bad output folder throws instead of
			// returning false.
			try
			{
				Daoobj_workspace	= Daoobj_dbEngine.Workspaces[0];
				Daoobj_Database		= Daoobj_workspace.OpenDatabase(dbFileName);//任意のデータベース
				Daoobj_Recordset	= Daoobj_Database.OpenRecordset(dbTableName,dao.RecordsetTypeEnum.dbOpenDynaset,dao.RecordsetOptionEnum.dbConsistent,dao.LockTypeEnum.dbOptimistic);//任意のテーブル

				// The text driver matches this section name against the CSV file's name, so
				// csvFileName is given without a folder.
				dbSchemas.WriteLine("[" + csvFileName + "]");
				dbSchemas.WriteLine("ColNameHeader = True");
				dbSchemas.WriteLine("CharacterSet = OEM");
				dbSchemas.WriteLine("Format = CSVDelimited");

				for (int i=0 ; i < Daoobj_Recordset.Fields.Count ; i++)
				{
					// Columns are numbered from 1: a third field named Code of type Text and size
					// 50 becomes Col3=Code Char Width 50.
					int Num=i + 1;

					string ColField
						= "Col" + Num.ToString()
						+ "=" + Daoobj_Recordset.Fields[i].Name + " ";
					switch (Daoobj_Recordset.Fields[i].Type)
					{
						case (short)dao.DataTypeEnum.dbBoolean    :	ColField += "Bit";break;
						case (short)dao.DataTypeEnum.dbByte       :	ColField += "Byte";break;
						case (short)dao.DataTypeEnum.dbInteger    :	ColField += "Short";break;
						case (short)dao.DataTypeEnum.dbLong       :	ColField += "Integer";break;
						case (short)dao.DataTypeEnum.dbCurrency   :	ColField += "Currency";break;
						case (short)dao.DataTypeEnum.dbSingle     :	ColField += "Single";break;
						case (short)dao.DataTypeEnum.dbDouble     :	ColField += "Float";break;
						case (short)dao.DataTypeEnum.dbDate       :	ColField += "Date";break;
						case (short)dao.DataTypeEnum.dbText       :	ColField += "Char Width " + Daoobj_Recordset.Fields[i].Size.ToString();break;
						case (short)dao.DataTypeEnum.dbMemo       :	ColField += "LongChar Attribute 32";break;
					}
					// Types not listed above leave the line as Col and number, an equals sign and
					// the name with a trailing space, and no type.
					dbSchemas.WriteLine(ColField);
				}

				// Closing runs in its own try, so a close error is ignored and the result stays
				// true.
				try
				{
					dbSchemas.Close();
					Daoobj_Recordset.Close();
					Daoobj_Database.Close();
					Daoobj_workspace.Close();
				}
				catch{}
			}
			catch
			{
				_return=false;
			}
			finally
			{
				dbSchemas			= null;
				Daoobj_Recordset	= null;
				Daoobj_Database		= null;
				Daoobj_workspace	= null;
				Daoobj_dbEngine		= null;

				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
			return _return;

		}

		/// <summary>
		/// Returns the names of the table's fields that pass the filter, in table order, or null on
		/// any error such as an unknown table. fieldsWork is sized for all fields, and only its
		/// first savedFieldsCounter entries are copied out.
		/// </summary>
		private string[] getFields(string targetFileName,string targetTableName,bool isSystemFieldMode,bool getAutoNumberField)
		{
			string[] _return;

			//DaoDLL必要
			dao.DBEngine dao_dbEngine=new dao.DBEngineClass();

			dao.Workspace dao_workspace=dao_dbEngine.Workspaces[0];
			dao.Database dao_Database=null;
			try
			{
				dao_Database=dao_workspace.OpenDatabase(targetFileName);//任意のデータベース

				dao.TableDef dao_TableDef=dao_Database.TableDefs[targetTableName];

				string[] fieldsWork=new string[dao_TableDef.Fields.Count];
				int savedFieldsCounter=0;

				for(int i=0;i < dao_TableDef.Fields.Count ;i++)
				{
					dao.Field dao_Field=dao_TableDef.Fields[i];
					int attributes
						=dao_Field.Attributes;
					int type_systemField=(int)dao.FieldAttributeEnum.dbSystemField;
					int type_autonumberField=(int)dao.FieldAttributeEnum.dbAutoIncrField;

					//システムフィールドを取得する場合
					if(isSystemFieldMode)
					{
						//システムフィールドの場合
						if((attributes & type_systemField) == type_systemField)
						{
							// In system mode only the system flag counts, and getAutoNumberField
							// is ignored.
							fieldsWork[savedFieldsCounter] = dao_Field.Name;
							savedFieldsCounter++;
						}
					}
					//システムフィールドではないフィールドを取得する場合
					else
					{
						//システムフィールドでなかったら
						if((attributes & type_systemField) != type_systemField)
						{
							if(getAutoNumberField)
							{
								fieldsWork[savedFieldsCounter] = dao_Field.Name;
								savedFieldsCounter++;
							}
							else
							{
								// For fields ID (auto-increment), Name and Date, passing false
								// returns Name and Date, and passing true returns all three.
								if((attributes & type_autonumberField) != type_autonumberField)
								{
									fieldsWork[savedFieldsCounter] = dao_Field.Name;
									savedFieldsCounter++;
								}
							}
						}	
					}
				}
				_return = new string[savedFieldsCounter];

				for(int i=0 ; i < savedFieldsCounter;i++)
				{
					_return[i] = fieldsWork[i];
				}
			}
			catch
			{
				_return = null;
			}
			finally
			{
				if(dao_Database!=null)
				{
					dao_Database.Close();
				}
				dao_workspace.Close();
				dao_dbEngine=null;
			}
			return _return;
		}

		/// <summary>
		/// Passes true for the auto-number flag, which has no effect in system mode.
		/// </summary>
		public string[] GetSystemFields(string targetFileName,string targetTableName)
		{
			return getFields(targetFileName,targetTableName,true,true);
		}

		//システムフィールドではないフィールドの取得
		//オートインクリメント設定のあるフィールドもシステムフィールドと判断
		//オートインクリメント設定のあるフィールドを取得するには、引数を true
		public string[] GetUnSystemFields(string targetFileName,string targetTableName,bool getAutoNumberField)
		{
			return getFields(targetFileName,targetTableName,false,getAutoNumberField);
		}
		
		/// <summary>
		/// Appends every row of the CSV file to targetTableName with one INSERT ... SELECT, reading
		/// the file through the Jet text driver with the CSV's folder as the database. That driver
		/// takes column names and types from a schema.ini in the folder when one is present, such
		/// as the one CreateSchemaIni writes.
		/// </summary>
		public bool ImportFromCsv(string csvFileName,string dbFileName,string targetTableName)
		{
			bool _return=true;

			//DaoDLL必要
			dao.DBEngine Daoobj_dbEngine=new dao.DBEngineClass();
			dao.Workspace Daoobj_workspace=null;
			dao.Database Daoobj_Database=null;

			dao.Workspace Daoobj_workspace2=null;
			dao.Database Daoobj_Database2=null;
			try
			{
				//テキストファイルを開く
				Daoobj_workspace2=Daoobj_dbEngine.Workspaces[0];
				// Opens the CSV's folder as a text database through the Text; connect string.
				Daoobj_Database2 = Daoobj_workspace2.OpenDatabase(Path.GetDirectoryName(csvFileName),null,null,"Text;");

				//テーブルデータを開く
				Daoobj_workspace=Daoobj_dbEngine.Workspaces[0];
				Daoobj_Database = Daoobj_workspace.OpenDatabase(dbFileName);

				//クエリソースにつかう名前の作成
				string queryTable = "[Text;database=" + Path.GetDirectoryName(csvFileName) +  "]." + Path.GetFileName(csvFileName);
				
				//SQL-INSERTの作成
				string sqlQuery
					= "INSERT INTO "
					+ targetTableName
					+ " SELECT * FROM " + queryTable;

				//インポートスタート
				Daoobj_Database.Execute(sqlQuery,null);

				// Close errors are swallowed, so the import still reports true once Execute has
				// succeeded.
				try
				{
					Daoobj_Database2.Close();
					Daoobj_workspace2.Close();
					Daoobj_Database.Close();
					Daoobj_workspace.Close();
				}
				catch
				{}
			}
			catch
			{
				_return=false;
			}
			finally
			{
				Daoobj_Database2	= null;
				Daoobj_workspace2	= null;
				Daoobj_Database		= null;
				Daoobj_workspace	= null;
				Daoobj_dbEngine		= null;

				// Forces a collection after dropping the references, so the DAO objects are
				// finalized before the method returns.
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
			return _return;
		}

		//レプリカ作成
		public bool MakeReplica(string srcFileName,string dstFileName)
		{
			// Creates a replica of srcFileName at dstFileName. The source must already be
			// replicable, and any failure returns false.
			bool _return=true;

			//DaoDLL必要
			dao.DBEngine dao_dbEngine=new dao.DBEngineClass();

			dao.Workspace dao_workspace=dao_dbEngine.Workspaces[0];
			dao.Database dao_Database=null;
			try
			{
				//データベースを開く
				//ただし、排他モードで開く
				dao_Database=dao_workspace.OpenDatabase(srcFileName,true);

				dao_Database.MakeReplica(dstFileName,"");
			}
			catch
			{
				_return=false;
			}
			finally
			{
				if(dao_Database!=null)
				{
					dao_Database.Close();
				}
				dao_workspace.Close();
				dao_dbEngine=null;
			}
			return _return;
		}

		//targetFileName1 を元として、targetFileName2と同期をとる。
		public bool Synchronize(string targetFileName1,string targetFileName2)
		{
			// dbRepImpExpChanges sends changes both ways, so a successful call leaves each file
			// with the other's changes.
			bool _return=true;

			//DaoDLL必要
			dao.DBEngine dao_dbEngine		= new dao.DBEngineClass();
			dao.Workspace dao_workspace		= dao_dbEngine.Workspaces[0];
			dao.Database dao_Database		= null;

			try
			{
				//データベースを開く
				dao_Database=dao_workspace.OpenDatabase(targetFileName1);

				//ターゲットとレプリカを同期
				dao_Database.Synchronize(targetFileName2,dao.SynchronizeTypeEnum.dbRepImpExpChanges);
			}
			catch
			{
				_return=false;
			}
			finally
			{
				if(dao_Database!=null)
				{
					dao_Database.Close();
				}
				dao_workspace.Close();
				dao_dbEngine=null;
			}
			return _return;
		}
	}
}
