using System;
using System.Collections;
using System.Windows.Forms;

namespace Domain_Watcher
{
  /// <summary>
  /// The store that every window of the program reads and writes.
  /// </summary>
  public class Main
  {
    public static DBFile DB;
  }

  /// <summary>
  /// The start: STORE GROUP [ITEM]... An ITEM LOCALGROUP=MEMBER wants MEMBER in LOCALGROUP,
  /// LOCALGROUP=MEMBER=REMOVE wants it out, and COMPUTER:OP|ARG1|ARG2 proposes one operation on
  /// COMPUTER.
  /// </summary>
  public class Program
  {
    [STAThread]
    static void Main(string[] args)
    {
      Application.EnableVisualStyles();
      Application.Run(Start(args));
    }

    public static LocalSecurityApply Start(string[] args)
    {
      Domain_Watcher.Main.DB = new DBFile(args[0]);
      Domain_Watcher.Main.DB.LOAD();

      Hashtable LOCAL_GROUPS = new Hashtable();
      Hashtable COMPUTERS_USERS = new Hashtable();
      for (int i = 2; i < args.Length; i++)
      {
        if (args[i].IndexOf("|") >= 0)
        {
          string[] item = args[i].Split(new char[] { ':' }, 2);
          if (!COMPUTERS_USERS.ContainsKey(item[0]))
            COMPUTERS_USERS.Add(item[0], new Hashtable());
          ((Hashtable)COMPUTERS_USERS[item[0]])[item[1]] = item[1];
        }
        else
        {
          string[] item = args[i].ToUpper().Split('=');
          if (!LOCAL_GROUPS.ContainsKey(item[0]))
            LOCAL_GROUPS.Add(item[0], new Hashtable());
          ((Hashtable)LOCAL_GROUPS[item[0]])[item[1]] = item.Length > 2 ? item[2] : "ADD";
        }
      }

      LocalSecurityApply form = new LocalSecurityApply(ref LOCAL_GROUPS, args[1], ref COMPUTERS_USERS);

      Hashtable Args = new Hashtable();
      Args.Add("NAME", args[1]);
      DBFile.OneToMany Group = Domain_Watcher.Main.DB.BuildOneToMany("GROUP", "PC",
        (long)Domain_Watcher.Main.DB.SELECT_WHERE_EQUALS("GROUP", Args).Rows[0]["ID"]);
      foreach (System.Data.DataRow PC in Group.Childs)
        form.QueryPC(PC["NAME"].ToString());

      form.Show();
      form.ApplyGroupsChanges();
      return form;
    }
  }
}
