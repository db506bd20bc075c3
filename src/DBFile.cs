 /*
  * Keeps a set of named tables in memory in a DataSet and saves the whole set, schema included, to
  * the one XML file given at construction. Tables are built from a map of column name to DataType.
  * Rows are then added, matched, updated and deleted through Hashtables of column names and
  * values, and a row matches only when every listed column Equals the given value. OneToMany ties
  * one parent row to child rows through a third link table named Parent_HAS_ChildS, whose columns
  * are named after the two tables. LOAD must run before a saved store can be read, and SAVE writes
  * only what DS holds at that moment.
  */
 using System;
 using System.Collections;
 using System.Data;
 using System.Threading;

 namespace Domain_Watcher
 {
  public class DBFile
  {
   /// <summary>
   /// Every method looks its table up here by name, so an unknown name gives a null table from the
   /// indexer and then a NullReferenceException when it is used.
   /// </summary>
   private DataSet DS;
   private string STORE;
   /// <summary>
   /// Column kinds for CREATE_TABLE: KEY and LONG both become Int64, and KEY also becomes a
   /// non-null auto-increment column starting at 1.
   /// </summary>
   public enum DataType:ushort
   {
    KEY=0,
    LONG=1,
    STRING=2,
    DATETIME=3,
    BOOL=4
   }
   
   public DBFile(string FullStoreFileName)
   {
    STORE=FullStoreFileName;
    DS=new DataSet();
   }

   /// <summary>
   /// Only the rows go; the columns and the auto-increment settings stay.
   /// </summary>
   public void CLEAR_TABLE(string TableName)
   {
    DS.Tables[TableName].Rows.Clear();
   }
   public void CLEAR_ALL_TABLES()
   {
    foreach(DataTable d in DS.Tables)
    {
     d.Rows.Clear();
    }
   }

   public void SAVE()
   {
    DS.WriteXml(STORE,XmlWriteMode.WriteSchema);
   }
   /// <summary>
   /// ReadSchema reads the inline schema that SAVE writes, so the Int64, DateTime and Boolean
   /// column types set by CREATE_TABLE come back with the data.
   /// </summary>
   public void LOAD()
   {
    DS.ReadXml(STORE,XmlReadMode.ReadSchema);
   }

   /// <summary>
   /// Each Hashtable value must be a boxed DataType. A value boxed as another type, such as int,
   /// throws InvalidCastException when it is unboxed. Columns are added in Hashtable key order, not
   /// in the order the entries were inserted.
   /// </summary>
   public void CREATE_TABLE(string TableName,Hashtable Name_To_DataType)
   {
    DataTable dt=DS.Tables.Add(TableName);
    foreach(string ss in Name_To_DataType.Keys)
    {
     DataColumn dc=new DataColumn(ss);
     switch((DataType)Name_To_DataType[ss])
     {
      // Each new row gets the next number (1, 2, 3...) without the caller setting it. OneToMany
      // expects a column named ID of this kind.
      case DataType.KEY:
      {
       dc.AllowDBNull=false;
       dc.AutoIncrement=true;
       dc.AutoIncrementSeed=1;
       dc.AutoIncrementStep=1;
       dc.DataType=System.Type.GetType("System.Int64");
       break;
      }
      case DataType.LONG:
      {
       dc.DataType=System.Type.GetType("System.Int64");
       break;
      }
      case DataType.STRING:
      {
       dc.DataType=System.Type.GetType("System.String");
       break;
      }
      case DataType.DATETIME:
      {
       dc.DataType=System.Type.GetType("System.DateTime");
       break;
      }
      case DataType.BOOL:
      {
       dc.DataType=System.Type.GetType("System.Boolean");
       break;
      }
     }
     dt.Columns.Add(dc);
    }
   }
   /// <summary>
   /// Hashtable.Add throws ArgumentException on a repeated key, so the values in Column1 must be
   /// unique across the table.
   /// </summary>
   public Hashtable GET_HASH_FROM_TABLE(string TableName,string Column1,string Column2)
   {
    Hashtable h=new Hashtable();
    foreach(DataRow row in DS.Tables[TableName].Rows)
    {
     h.Add(row[Column1],row[Column2]);
    }
    return h;
   }

   /// <summary>
   /// Returns true at the first row whose listed columns all match. Equals also compares the boxed
   /// types, so an int 5 does not match 5 in an Int64 column. With an empty NAMES_VALUES every row
   /// matches, so the result is true exactly when the table has rows.
   /// </summary>
   public bool EXISTS(string TableName,Hashtable NAMES_VALUES)
   {
    bool found=true;
    foreach(DataRow row in DS.Tables[TableName].Rows)
    {
     found=true;
     foreach(string ss in NAMES_VALUES.Keys)
     {
      if(found && row[ss].Equals(NAMES_VALUES[ss]))
      {
      }
      else
      {
       found=false;
      }
     }
     if(found)
     {
      return true;
     }
    }
    return false;
   }
   public DataTable GET_TABLE(string TableName)
   {
    return DS.Tables[TableName];
   }
   /// <summary>
   /// Clone copies only the columns, and each matching row's values are copied into a new row, so
   /// edits to the result never reach DS. Copying ItemArray also keeps the source ID values in a
   /// KEY column.
   /// </summary>
   public DataTable SELECT_WHERE_EQUALS(string TableName,Hashtable NAMES_VALUES)
   {
    DataTable d=DS.Tables[TableName].Clone();
    d.Rows.Clear();
    bool found;
    foreach(DataRow row in DS.Tables[TableName].Rows)
    {
     found=true;
     foreach(string ss in NAMES_VALUES.Keys)
     {
      if(found && row[ss].Equals(NAMES_VALUES[ss]))
      {
      }
      else
      {
       found=false;
      }
     }
     if(found)
     {
      DataRow row2=d.NewRow();
      row2.ItemArray=row.ItemArray;
      d.Rows.Add(row2);
     }
    }
    return d;
   }
   /// <summary>
   /// Returns the first live DataRow seen for each distinct value, in table order. For example,
   /// values A, B, A, C return the first, second and fourth rows.
   /// </summary>
   public ArrayList SELECT_DISTINCT(string TableName,string ColumnName)
   {
    ArrayList values=new ArrayList();
    ArrayList rows=new ArrayList();
    foreach(DataRow row in DS.Tables[TableName].Rows)
    {
     if(!values.Contains(row[ColumnName]))
     {
      rows.Add(row);
      values.Add(row[ColumnName]);
     }
    }
    return rows;
   }
   /// <summary>
   /// A value is marked as seen only on a matching row. So if a value first shows up on a
   /// non-matching row, a later matching row with that value is still returned.
   /// </summary>
   public ArrayList SELECT_DISTINCT(string TableName,string ColumnName,Hashtable WHERE_NAMES_VALUES)
   {
    ArrayList rows=new ArrayList();
    ArrayList values=new ArrayList();
    bool found;
    foreach(DataRow row in DS.Tables[TableName].Rows)
    {
     if(!values.Contains(row[ColumnName]))
     {
      found=true;
      foreach(string ss in WHERE_NAMES_VALUES.Keys)
      {
       if(found && row[ss].Equals(WHERE_NAMES_VALUES[ss]))
       {
       }
       else
       {
        found=false;
       }
      }
      if(found)
      {
       rows.Add(row);
       values.Add(row[ColumnName]);
      }
     }
    }
    return rows;
   }
   /// <summary>
   /// Columns left out of NAMES_VALUES keep their defaults, and a KEY column gets its next number.
   /// A value that cannot convert to the column type throws before Rows.Add, so no row is added.
   /// </summary>
   public void INSERT_TO(string TableName,Hashtable NAMES_VALUES)
   {
    DataRow d=DS.Tables[TableName].NewRow();
    foreach(string ss in NAMES_VALUES.Keys)
    {
     d[ss]=NAMES_VALUES[ss];
    }
    DS.Tables[TableName].Rows.Add(d);
   }
   /// <summary>
   /// Returns the number of matched rows, and every SET column is written on each of them. An empty
   /// WHERE matches every row.
   /// </summary>
   public int UPDATE_WHERE(string TableName,Hashtable WHERE_NAMES_VALUES,Hashtable SET_NAMES_VALUES)
   {
    bool found;
    int updates=0;
    foreach(DataRow d in DS.Tables[TableName].Rows)
    {
     found=true;
     foreach(string ss in WHERE_NAMES_VALUES.Keys)
     {
      if(found && d[ss].Equals(WHERE_NAMES_VALUES[ss]))
      {
      }
      else
      {
       found=false;
      }
     }
     if(found)
     {
      updates++;
      foreach(string ss in SET_NAMES_VALUES.Keys)
      {
       d[ss]=SET_NAMES_VALUES[ss];
      }
     }
    }
    return updates;
   }
   /// <summary>
   /// Matching rows are gathered first and deleted after the scan, because changing Rows inside the
   /// foreach would throw. DataRow.Delete marks rows as deleted, unlike the Rows.Remove used in
   /// OneToMany. Rows added since the last AcceptChanges are removed at once.
   /// </summary>
   public int DELETE_WHERE(string TableName,Hashtable WHERE_NAMES_VALUES)
   {
    bool found;
    int deletes=0;
    ArrayList al=new ArrayList();
    foreach(DataRow d in DS.Tables[TableName].Rows)
    {
     found=true;
     foreach(string ss in WHERE_NAMES_VALUES.Keys)
     {
      if(found && d[ss].Equals(WHERE_NAMES_VALUES[ss]))
      {
      }
      else
      {
       found=false;
      }
     }
     if(found)
     {
      deletes++;
      al.Add(d);
     }
    }
    foreach(DataRow d in al)
    {
     d.Delete();
    }
    return deletes;
   }

   /// <summary>
   /// Returns -1 for an empty table. The cast throws if the column is not Int64 or holds DBNull.
   /// </summary>
   public Int64 SELECT_MAX_INT64(string TableName,string FieldName)
   {
    Int64 max=-1;
    foreach(DataRow d in DS.Tables[TableName].Rows)
    {
     if((Int64)d[FieldName]>max)
     {
      max=(Int64)d[FieldName];
     }
    }
    return max;
   }
   public bool TABLE_EXISTS(string TableName)
   {
    return DS.Tables.Contains(TableName);
   }
   /// <summary>
   /// Copies every column, including DBNull values, keyed by column name.
   /// </summary>
   public Hashtable ROW_TO_HASHTABLE(DataRow DR)
   {
    Hashtable te=new Hashtable();
    foreach(DataColumn DC in DR.Table.Columns)
    {
     te.Add(DC.ColumnName,DR[DC.ColumnName]);
    }
    return te;
   }
   /// <summary>
   /// The link table is found by the naming rule: for example, PERSON and CAR give PERSON_HAS_CARS.
   /// </summary>
   public OneToMany BuildOneToMany(string TableOneName,string TableManyName,long KeyValue)
   {
    return new OneToMany(DS.Tables[TableOneName],DS.Tables[TableManyName],DS.Tables[TableOneName+"_HAS_"+TableManyName+"S"],KeyValue);
   }
   /// <summary>
   /// A view of one parent row Me and its children. Childs holds the current child rows and Indexes
   /// holds their link rows. UpdateTheChildsArray refreshes both; CreateLink and CreateChild call
   /// it when asked, and DeleteSelectedChild calls it every time. The parent and child tables both
   /// need an Int64 ID column.
   /// </summary>
   public class OneToMany
   {
    public DataRow[] Childs;
    private DataRow[] Indexes;
    public DataRow Me;
    public Int64 ChildsCount;
    private DataTable TableMeInt;
    private DataTable TableChildsInt;
    private DataTable TableIndexInt;
    /// <summary>
    /// If no row has an ID equal to KeyValue, Me stays null and Childs is never built. The long
    /// KeyValue and the Int64 column values compare equal through Equals.
    /// </summary>
    public OneToMany(DataTable TableMe,DataTable TableChilds,DataTable TableIndex,long KeyValue)
    {
     TableMeInt=TableMe;
     TableIndexInt=TableIndex;
     TableChildsInt=TableChilds;
     foreach(DataRow row in TableMe.Rows)
     {
      if(row["ID"].Equals(KeyValue))
      {
       Me=row;
       ChildsCount=UpdateTheChildsArray(KeyValue);
       break;
      }
     }
    }
    public void ReReadChilds()
    {
     ChildsCount=UpdateTheChildsArray((Int64)Me["ID"]);
    }
    /// <summary>
    /// Gathers the link rows whose parent column equals KeyValue, then walks the child table and
    /// fills Childs in child-table order, not link order. For example, links to IDs 7 and 3 over a
    /// child table ordered 3, 7 give Childs [3, 7]. The i!=Count check stops matching once every
    /// slot is filled. A link whose child ID is absent leaves a null slot at the end. Returns the
    /// number of links found.
    /// </summary>
    private Int64 UpdateTheChildsArray(Int64 KeyValue)
    {
     ArrayList ChildsIDs=new ArrayList();
     ArrayList IndexRows=new ArrayList();
     foreach(DataRow row in TableIndexInt.Rows)
     {
      if(row[TableMeInt.TableName].Equals(KeyValue))
      {
       ChildsIDs.Add(row[TableChildsInt.TableName]);
       IndexRows.Add(row);
      }
     } 
     this.Childs=new DataRow[ChildsIDs.Count];
     long i=0;
     foreach(DataRow row in TableChildsInt.Rows)
     {
      if(i!=ChildsIDs.Count)
      {
       foreach(object o in ChildsIDs)
       {
        if(row["ID"].Equals(o))
        {
         this.Childs[i]=row;
         i++;
        }
       }
      }
     }
     // Indexes keeps the link rows in link-table order, which need not line up with Childs.
     Indexes=new DataRow[ChildsIDs.Count];
     i=0;
     foreach(DataRow row in IndexRows)
     {
      Indexes[i]=row;
      i++;
     }
     return ChildsIDs.Count;
    }
    /// <summary>
    /// Adds one link row from Me to the given child ID. Childs shows the new link only after a
    /// reread.
    /// </summary>
    public void CreateLink(long ID_in_Childs_Table, bool ReReadChilds)
    {
     {
      DataRow row=TableIndexInt.NewRow();
      row[TableMeInt.TableName]=Me["ID"];
      row[TableChildsInt.TableName]=ID_in_Childs_Table;
      TableIndexInt.Rows.Add(row);
     }
     if(ReReadChilds)
     {
      ChildsCount=UpdateTheChildsArray((Int64)Me["ID"]);
     }
    }
    /// <summary>
    /// After the child row is added, the largest ID now in the child table, counting the new row,
    /// becomes the ID that is linked to Me. For example, rows with IDs 1 and 2 plus the new row 3
    /// give LastID 3.
    /// </summary>
    public void CreateChild(Hashtable NAMES_VALUES,bool DoNotUpdateChildsArray)
    {
     DataRow row=TableChildsInt.NewRow();
     foreach(string ss in NAMES_VALUES.Keys)
     {
      row[ss]=NAMES_VALUES[ss];
     }
     TableChildsInt.Rows.Add(row);
     long LastID=0;
     foreach(DataRow row2 in TableChildsInt.Rows)
     {
      if(LastID<((Int64)row2["ID"]))
      {
       LastID=(Int64)row2["ID"];
      }
     }
     row=TableIndexInt.NewRow();
     row[TableMeInt.TableName]=Me["ID"];
     row[TableChildsInt.TableName]=LastID;
     TableIndexInt.Rows.Add(row);
     if(!DoNotUpdateChildsArray)
     {
      ChildsCount=UpdateTheChildsArray((Int64)Me["ID"]);
     }
    }
    /// <summary>
    /// Removes the link rows and, unless DeleteOnlyLinks is set, the child rows held since the last
    /// reread. The return value counts child rows removed, so it is 0 when only links go. Childs is
    /// left null, so it must be reread before it is used again.
    /// </summary>
    public long DeleteChilds(bool DeleteOnlyLinks)
    {
     long cnt=0;
     if(!DeleteOnlyLinks)
     {
      foreach(DataRow row in Childs)
      {
       TableChildsInt.Rows.Remove(row);
       cnt++;
      }
     }
     // The lock on the link table holds off only other code that locks the same object.
     Monitor.Enter(this.TableIndexInt);
     try
     {
      foreach(DataRow row in Indexes)
      {
       TableIndexInt.Rows.Remove(row);
      }
     }
     finally
     {
      Monitor.Exit(this.TableIndexInt);
     }

     Childs=null;
     ChildsCount=0;
     return cnt;
    }
	/// <summary>
	/// Removes the first link that joins ChildRow to Me and, unless DeleteOnlyLink is set, the
	/// child row too, then rereads. Returns true only if a link was found; the child row is removed
	/// either way.
	/// </summary>
	public bool DeleteSelectedChild(DataRow ChildRow,bool DeleteOnlyLink)
	{
	  bool ret=false;
	  foreach(DataRow row in TableIndexInt.Rows)
	  {
	    // The link row must join this child to Me, as the child can be linked to other parents too.
	    if(row[ChildRow.Table.TableName].Equals(ChildRow["ID"]) && row[TableMeInt.TableName].Equals(Me["ID"]))
	    {
	      TableIndexInt.Rows.Remove(row);
	      ret=true;
	      // The loop leaves right after Remove, so it never continues enumerating the changed
	      // collection.
	      break;
	    }
	  }
	  
	  if(!DeleteOnlyLink) TableChildsInt.Rows.Remove(ChildRow);

	  ReReadChilds();
	  
	  return ret;
	}
   
    /// <summary>
    /// LeaveChildsAlive is passed on as DeleteOnlyLinks, and then Me itself is removed.
    /// DeleteChilds works from Childs, so Childs must be current.
    /// </summary>
    public void DeleteAll(bool LeaveChildsAlive)
    {
     DeleteChilds(LeaveChildsAlive);
     TableMeInt.Rows.Remove(Me);
    }
   }
  }
 }
