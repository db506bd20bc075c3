/*
 * Builds and runs a checked list of local account and group changes for the computers of one
 * stored group. The constructor loads the group's computers from Main.DB. ApplyGroupsChanges
 * compares each computer's stored memberships with the wanted ones in LOCAL_GROUPS, fills the list
 * with one list group per computer, and appends the prepared operations from COMPUTERS_USERS. The
 * apply button turns checked items into task arrays and starts one worker thread per list group
 * running DoTasks, then polls a shared result queue and two counters on the UI thread until both
 * counters reach zero. Each worker finishes by calling QueryPC to reread its computer's users,
 * groups and members into Main.DB under a lock on Main.DB, and the database is saved once every
 * thread is done.
 */
using System;
using System.Management;
using System.Collections;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Drawing;

namespace Domain_Watcher
{
	public class LocalSecurityApply : System.Windows.Forms.Form
  {
    /// <summary>
    /// Wanted membership per local group name: each value is a table from member name to a value,
    /// where "REMOVE" marks a member to take out and any other value marks one to add or keep.
    /// </summary>
    private System.Collections.Hashtable LOCAL_GROUPS;
    /// <summary>
    /// Names of the group's computers; stays null when the group has none, which makes
    /// ApplyGroupsChanges return at once.
    /// </summary>
    private System.Collections.ArrayList COMPUTERS;
    private System.Collections.Hashtable COMPUTERS_USERS;

    /// <summary>
    /// The stored group row linked to its PC rows; its Childs drive the per-computer loop in
    /// ApplyGroupsChanges.
    /// </summary>
    private DBFile.OneToMany Group;

    /// <summary>
    /// One entry per list group, each an ArrayList of string[5] tasks; every DoTasks thread
    /// dequeues exactly one entry, so entries and started threads must match in number, and any
    /// thread may get any entry.
    /// </summary>
    private System.Collections.Queue Tasks;
    /// <summary>
    /// string[2] pairs of list item index and outcome text, filled by workers and drained by the UI
    /// loop; both sides lock the queue object itself.
    /// </summary>
    private System.Collections.Queue Results;

    /// <summary>
    /// Checked tasks not yet done: raised in the click handler, lowered by a worker after each task
    /// whatever its outcome.
    /// </summary>
    private int TaskExitCounter;
    /// <summary>
    /// Computers with at least one checked task whose QueryPC refresh has not finished; the wait
    /// loop stops only when this and TaskExitCounter are both zero.
    /// </summary>
    private int RefreshCounter;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;
    private StatusStrip statusStrip1;
    private ToolStripStatusLabel toolStripStatusLabel1;
    private ToolStripStatusLabel Status;
    private ImageList imageList1;
    private ToolStrip toolStrip1;
    private ToolStripButton toolStripButton2;
    private ListView LIST;
    private ColumnHeader columnHeader2;
    private ColumnHeader columnHeader3;
    private ToolStripStatusLabel toolStripStatusLabel2;
    private ToolStripProgressBar PG_TASKS;
    private ToolStripStatusLabel toolStripStatusLabel3;
    private ToolStripProgressBar PG_REFRESH;

    /// <summary>
    /// Looks up the group's ID by name, where Rows[0] throws when no row matches, and keeps the
    /// names of its PC rows.
    /// </summary>
    public LocalSecurityApply(ref System.Collections.Hashtable HLOCAL_GROUPS,
      string GroupName, ref System.Collections.Hashtable HCOMPUTERS_USERS)
    {
      InitializeComponent();
      
      this.LOCAL_GROUPS = HLOCAL_GROUPS;
      this.COMPUTERS_USERS = HCOMPUTERS_USERS;

      System.Collections.Hashtable Args = new System.Collections.Hashtable();
      Args.Add("NAME", GroupName);

      long GROUP_ID = (long)Main.DB.SELECT_WHERE_EQUALS("GROUP", Args).Rows[0]["ID"];

      this.Group = Main.DB.BuildOneToMany("GROUP", "PC", GROUP_ID);

      if (this.Group.ChildsCount == 0)
        return;

      this.COMPUTERS = new ArrayList();
      foreach (System.Data.DataRow g in this.Group.Childs)
      {
        this.COMPUTERS.Add(g["NAME"].ToString());
      }
    }

    /// <summary>
    /// Each column gets half the list width; the empty catch covers a list with fewer than two
    /// columns. The Resize handler is attached here, after the form has loaded.
    /// </summary>
    private void LocalSecurityApply_Load(object sender, EventArgs e)
    {
      try
      {
        this.LIST.Columns[0].Width = this.LIST.Width / 2;
        this.LIST.Columns[1].Width = this.LIST.Width / 2;
      }
      catch { }
      
      this.Resize += new EventHandler(LocalSecurityApply_Resize);
    }

    private void LocalSecurityApply_Resize(object sender, EventArgs e)
    {
      try
      {
        this.LIST.Columns[0].Width = this.LIST.Width / 2;
        this.LIST.Columns[1].Width = this.LIST.Width / 2;
      }
      catch { }
    }

    /// <summary>
    /// Builds items only from what QueryPC last stored in Main.DB, not from live reads of the
    /// computers. Wanted group names that a computer does not have are skipped without any item.
    /// </summary>
    public void ApplyGroupsChanges()
    {
      try
      {
        this.LIST.Columns[0].Width = this.LIST.Width / 2;
        this.LIST.Columns[1].Width = this.LIST.Width / 2;
      }
      catch { }

      if (this.COMPUTERS == null || this.COMPUTERS.Count == 0)
        return;

      this.LIST.BeginUpdate();

      if (this.Group.ChildsCount > 0)
      {
        foreach (System.Data.DataRow COMPUTER in this.Group.Childs)
        {
          this.Status.Text = COMPUTER["NAME"].ToString();

          // The list group's key and header are the computer name; the click handler later reads
          // it back as the target computer of each task.
          this.LIST.Groups.Add(COMPUTER["NAME"].ToString(), COMPUTER["NAME"].ToString());
          // DoEvents plus a 10-tick sleep, one microsecond, keeps the window repainting during the
          // database loops.
          Application.DoEvents();
          System.Threading.Thread.Sleep(new TimeSpan(10));

          //
          // Получаем массив USER_GROUP_MEMBER[] для каждой USER_GROUP на PC
          //
          Hashtable USER_GROUPS_HT = new Hashtable();
          DBFile.OneToMany USER_GROUP = Main.DB.BuildOneToMany("PC", "USER_GROUP", (long)COMPUTER["ID"]);
          if (USER_GROUP.ChildsCount > 0)
          {
            foreach (System.Data.DataRow group in USER_GROUP.Childs)
            {
              DBFile.OneToMany USERS = Main.DB.BuildOneToMany("USER_GROUP", "USER", (long)group["ID"]);

              ArrayList USERS_LIST = new ArrayList();
              if (USERS.ChildsCount > 0)
              {
                foreach (System.Data.DataRow USER in USERS.Childs)
                { USERS_LIST.Add(USER["NAME"].ToString()); }
              }

              USER_GROUPS_HT.Add(group["NAME"].ToString(), USERS_LIST);
            }
          }

          DBFile.OneToMany LOCAL_USERS = Main.DB.BuildOneToMany("PC", "USER", (long)COMPUTER["ID"]);

          // Local user names are uppercased so the check below matches a member name in any case,
          // e.g. "admin" matches a stored "Admin".
          ArrayList LOCAL_USERS_LIST = new ArrayList();
          if (LOCAL_USERS.ChildsCount > 0)
          {
            foreach (System.Data.DataRow USER in LOCAL_USERS.Childs)
            { LOCAL_USERS_LIST.Add(((string)USER["NAME"]).ToUpper()); }
          }

          // For each wanted group present on this computer, add items come from wanted members
          // missing from the stored list, and remove items from stored members that are unwanted
          // or marked REMOVE; these checks compare exact strings.
          foreach (string group_name in this.LOCAL_GROUPS.Keys)
          {
            if (USER_GROUPS_HT.ContainsKey(group_name))
            {
              ArrayList USERS_list = (ArrayList)USER_GROUPS_HT[group_name];
              Hashtable members = (Hashtable)this.LOCAL_GROUPS[group_name];
              
              foreach (string mem in members.Keys)
              {
                Application.DoEvents();
                System.Threading.Thread.Sleep(new TimeSpan(10));

                if (!members[mem].ToString().Equals("REMOVE")
                  && !USERS_list.Contains(mem))
                {
                  ListViewItem li = LIST.Items.Add("Add <" + mem + "> to <" + group_name + ">");
                  li.Checked = true;
                  li.ImageKey = "ADD_USER";
                  li.Group = this.LIST.Groups[COMPUTER["NAME"].ToString()];

                  if (mem.IndexOf("\\") > 0)
                  {
                    li.Tag = "ADD|" + mem + "|" + group_name;
                  }
                  else if (LOCAL_USERS_LIST.Contains(mem.ToUpper()))
                  {
                    li.Tag = "ADD|" + mem + "|" + group_name;
                  }
                  else
                    LIST.Items.Remove(li);
                }
              }

              // A stored member absent from the wanted table gets a remove item, and so does one
              // present with the value "REMOVE"; the two conditions exclude each other, so a
              // member gets at most one item.
              foreach (string user in USERS_list)
              {
                if (!members.ContainsKey(user))
                {
                  ListViewItem li = LIST.Items.Add("Remove <" + user + "> from <" + group_name + ">");
                  li.Checked = true;
                  li.ImageKey = "REMOVE";
                  li.Group = this.LIST.Groups[COMPUTER["NAME"].ToString()];
                  li.Tag = "REMOVE|" + user + "|" + group_name;
                }
                if (members.ContainsKey(user) && ((string)members[user]).Equals("REMOVE"))
                {
                  ListViewItem li = LIST.Items.Add("Remove <" + user + "> from <" + group_name + ">");
                  li.Checked = true;
                  li.ImageKey = "REMOVE";
                  li.Group = this.LIST.Groups[COMPUTER["NAME"].ToString()];
                  li.Tag = "REMOVE|" + user + "|" + group_name;
                }
              }
            }          
          }
        }
      }
      this.LIST.EndUpdate();

      this.Status.Text = "Lookup in local users change";
      // COMPUTERS_USERS maps a computer name to a table of display text and "OP|arg1|arg2" tags.
      // The key must equal a computer name used for the list groups above, or Groups[C] gives no
      // group.
      foreach (string C in this.COMPUTERS_USERS.Keys)
      {
        System.Collections.Hashtable Users = (Hashtable)this.COMPUTERS_USERS[C];
        foreach (string U in Users.Keys)
        {
          ListViewItem li = this.LIST.Items.Add(U);
          li.Tag = Users[U];

          li.Group = this.LIST.Groups[C];
          // The image key is the operation word before the first '|', so these tags must start
          // with a key defined in imageList1, such as LOCK or RENAME.
          li.ImageKey = Users[U].ToString().Split('|')[0];
          li.Checked = true;
        }
      }
      this.LIST.EndUpdate();

      this.Status.Text = "";
      this.toolStripStatusLabel1.Text = "Query complete. All checked operations will execute when you press the Apply Changes button";
    }

    /// <summary>
    /// Replaces the stored snapshot of one computer: deletes its group members, groups and local
    /// users, then reads them back from the computer through NetFunc. Runs on worker threads, so
    /// each Main.DB step is wrapped in Monitor on Main.DB. A failed network read is swallowed,
    /// leaving that part of the snapshot empty.
    /// </summary>
    public void QueryPC(string PC_Name)
    {
      NetFunc net = new NetFunc();

      System.Collections.Hashtable Args = new System.Collections.Hashtable();
      Args.Add("NAME", PC_Name);

      Monitor.Enter(Main.DB);
      // Rows[0] throws if no PC row has this name.
      System.Data.DataRow PC = Main.DB.SELECT_WHERE_EQUALS("PC", Args).Rows[0];
      DBFile.OneToMany group_user_one_to_many
        = Main.DB.BuildOneToMany("PC", "USER_GROUP", (long)PC["ID"]);
      Monitor.Exit(Main.DB);
      //
      // для каждой USER_GROUP удаляем все её записи при помощи БД
      //
      if (group_user_one_to_many.ChildsCount > 0)
      {
        // Each group's members are deleted first, while the group rows still exist to build the
        // relation from their IDs.
        foreach (System.Data.DataRow group_user in group_user_one_to_many.Childs)
        {
          Monitor.Enter(Main.DB);
          DBFile.OneToMany group_user_user_one_to_many
            = Main.DB.BuildOneToMany("USER_GROUP", "USER", (long)group_user["ID"]);
          group_user_user_one_to_many.DeleteChilds(false);
          Monitor.Exit(Main.DB);
        }
        Monitor.Enter(Main.DB);
        group_user_one_to_many.DeleteChilds(false);
        Monitor.Exit(Main.DB);
      }
      //
      // удаляем всех локальных пользователей
      //
      Monitor.Enter(Main.DB);
      DBFile.OneToMany pc_user = Main.DB.BuildOneToMany("PC", "USER", (long)PC["ID"]);
      Monitor.Exit(Main.DB);
      if (pc_user.ChildsCount > 0)
      {
        Monitor.Enter(Main.DB);
        pc_user.DeleteChilds(false);
        Monitor.Exit(Main.DB);
      }
      //
      // получаем локальных пользователей компьютера и заполняем их в БД
      //
      try
      {
        Hashtable Users = net.GetUsersWithSIDs(PC["NAME"].ToString());
        Hashtable Users_locked = net.GetUsersWithLocked(PC["NAME"].ToString());

        foreach (string user in Users.Keys)
        {
          Hashtable user_ht = new Hashtable();
          // User names are stored lowercased, while group names and group member names are stored
          // uppercased; ApplyGroupsChanges compares against these stored forms.
          user_ht.Add("NAME", user.ToLower());
          user_ht.Add("SID", Convert.ToInt64(Users[user]));
          user_ht.Add("LOCKED", (bool)Users_locked[user]);

          //
          // добавляем запись при помощи БД
          //
          Monitor.Enter(Main.DB);
          pc_user.CreateChild(user_ht, true);
          Monitor.Exit(Main.DB);
        }
      }
      catch
      {}
      //
      // получаем локальные группы компьютера и заполняем их в БД
      //
      try
      {
        Hashtable Groups = net.GetGroupsAndSIDsFromServer(PC["NAME"].ToString());

        foreach (string group_name in Groups.Keys)
        {
          Hashtable grp_ht = new Hashtable();
          grp_ht.Add("NAME", group_name.ToUpper());
          grp_ht.Add("SID", Convert.ToInt64(Groups[group_name]));

          Monitor.Enter(Main.DB);
          group_user_one_to_many.CreateChild(grp_ht, true);
          Monitor.Exit(Main.DB);
        }
      }
      catch
      {}

      //
      // для каждой группы получаем её состав
      //
      Monitor.Enter(Main.DB);
      // Rereads the group rows so the member loop below sees the groups created above.
      group_user_one_to_many.ReReadChilds();
      Monitor.Exit(Main.DB);
      foreach (System.Data.DataRow group_user in group_user_one_to_many.Childs)
      {
        Monitor.Enter(Main.DB);
        DBFile.OneToMany group_user_user_one_to_many
          = Main.DB.BuildOneToMany("USER_GROUP", "USER", (long)group_user["ID"]);
        Monitor.Exit(Main.DB);

        try
        {
          ArrayList USERS
            = net.GetGroupMembers(group_user["NAME"].ToString(), PC["NAME"].ToString());

          foreach (string user in USERS)
          {
            Hashtable user_ht = new Hashtable();
            user_ht.Add("NAME", user.ToUpper());

            //
            // добавляем запись при помощи БД
            //
            Monitor.Enter(Main.DB);
            group_user_user_one_to_many.CreateChild(user_ht, true);
            Monitor.Exit(Main.DB);
          }
        }
        catch
        {}
      }
    }

    /// <summary>
    /// Each task is {operation, arg1, arg2, computer name, list item index}. Every task, success or
    /// failure, yields one result and one TaskExitCounter decrement, and an exception's message
    /// becomes the result text. An operation matching no case still gets a result, with null text.
    /// </summary>
    private void DoTasks()
    {
      Monitor.Enter(Tasks);
      ArrayList my_task = (ArrayList)Tasks.Dequeue();
      Monitor.Exit(Tasks);

      NetFunc net = new NetFunc();

      string PC_Name = "";
      foreach (string[] task in my_task)
      {
        PC_Name = task[3];

        string[] result = new String[2];
        result[0] = task[4];

        switch (task[0])
        {
          case "ADD":
            try
            {
              // AddUserToGroup and RemoveUserFromGroup take user, group, computer, while the other
              // calls take the computer first.
              net.AddUserToGroup(task[1], task[2], task[3]);
              result[1] = "OK";
            }
            catch (Exception ex)
            {
              result[1] = ex.Message;
            }
            break;
          case "REMOVE":
            try
            {
              net.RemoveUserFromGroup(task[1], task[2], task[3]);
              result[1] = "OK";
            }
            catch (Exception ex)
            {
              result[1] = ex.Message;
            }
            break;
          case "RENAME":
            try
            {
              net.RenameUser(task[3], task[1], task[2]);
              result[1] = "OK";
            }
            catch (Exception ex)
            {
              result[1] = ex.Message;
            }
            break;
          case "PASSWORD":
            try
            {
              net.ChangePassword(task[3], task[1], task[2]);
              result[1] = "OK";
            }
            catch (Exception ex)
            {
              result[1] = ex.Message;
            }
            break;
          case "LOCK":
            try
            {
              net.LockUser(task[3], task[1]);
              result[1] = "OK";
            }
            catch (Exception ex)
            {
              result[1] = ex.Message;
            }
            break;
          case "UNLOCK":
            try
            {
              net.UnLockUser(task[3], task[1]);
              result[1] = "OK";
            }
            catch (Exception ex)
            {
              result[1] = ex.Message;
            }
            break;
          case "RENAME_GROUP":
            try
            {
              net.RenameGroup(task[3], task[1], task[2]);
              result[1] = "OK";
            }
            catch (Exception ex)
            {
              result[1] = ex.Message;
            }
            break;
        }

        Monitor.Enter(Results);
        Results.Enqueue(result);
        Monitor.Exit(Results);

        Interlocked.Decrement(ref TaskExitCounter);
      }
      // An empty task list leaves PC_Name empty, so no refresh runs, matching RefreshCounter never
      // being raised for that group.
      if (!PC_Name.Equals(""))
      {
        QueryPC(PC_Name);
        Interlocked.Decrement(ref RefreshCounter);
      }
    }
    
		private void toolStripButton2_Click(object sender, System.EventArgs e)
		{
      // The button stays disabled until the run ends, so a press while it waits starts no second run.
      this.toolStripButton2.Enabled = false;
      // Fresh queues and zeroed counters for each run.
      Tasks = new System.Collections.Queue();
      Results = new System.Collections.Queue();

      TaskExitCounter = 0;
      RefreshCounter = 0;
      //
      // получаем массив активный задач и собираем его в очередь на обработку
      //
      bool REFRESH_COUNTED = false;
      // One task list and one thread per list group, even with no checked items: computers A with
      // two checked items, B with one and C with none give TaskExitCounter 3, RefreshCounter 2 and
      // three threads, the one that gets C's empty list ending at once.
      foreach (ListViewGroup G in this.LIST.Groups)
      {
        ArrayList lst = new ArrayList();
        REFRESH_COUNTED = false;
        foreach (ListViewItem L in G.Items)
        {
          if (L.Checked)
          {
            // The tag must split into at least three parts, op|arg1|arg2; the computer comes from
            // the item's group name, and the index finds the item again when its result comes
            // back.
            string[] IN = ((string)L.Tag).Split('|');
            string[] OUT = new String[5];
            OUT[0] = IN[0];
            OUT[1] = IN[1];
            OUT[2] = IN[2];
            OUT[3] = L.Group.Name;
            OUT[4] = L.Index.ToString();

            lst.Add(OUT);
            Interlocked.Increment(ref this.TaskExitCounter);

            if (!REFRESH_COUNTED)
            {
              REFRESH_COUNTED = true;
              Interlocked.Increment(ref this.RefreshCounter);
            }
          }
        }

        Monitor.Enter(Tasks);
        Tasks.Enqueue(lst);
        Monitor.Exit(Tasks);

        Thread thr = new System.Threading.Thread(new System.Threading.ThreadStart(DoTasks));
        thr.Start();
      }

      //
      // ожидаем результата исполнения очереди и выводим его на экран
      //
      this.PG_REFRESH.Maximum = this.RefreshCounter;
      this.PG_REFRESH.Value = 0;

      // Both bars show done work as Maximum minus the remaining counter.
      this.PG_TASKS.Maximum = this.TaskExitCounter;
      this.PG_TASKS.Value = 0;

      // Runs on the UI thread, which writes results into the list for the workers, while DoEvents
      // keeps the window responsive until both counters reach zero.
      while (true)
      {
        Monitor.Enter(Results);
        while (Results.Count != 0)
        {
          string[] result = (string[])Results.Dequeue();
          // The outcome text fills the second column of the item at the stored index.
          LIST.Items[Convert.ToInt32(result[0])].SubItems.Add(result[1]);
        }
        Monitor.Exit(Results);

        if (this.TaskExitCounter != 0 || this.RefreshCounter != 0)
        {
          this.Status.Text = this.TaskExitCounter.ToString() + " tasks remaining";

          this.PG_TASKS.Value = this.PG_TASKS.Maximum - this.TaskExitCounter;
          this.PG_REFRESH.Value = this.PG_REFRESH.Maximum - this.RefreshCounter;
        }
        else
          { this.Status.Text = "All tasks done!"; break; }

        Application.DoEvents();
        System.Threading.Thread.Sleep(new TimeSpan(10));
      }

      // Saved once, after every worker's QueryPC has finished.
      Main.DB.SAVE();
      this.toolStripButton2.Enabled = true;
    }

    protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
        { components.Dispose(); }
			}
			base.Dispose( disposing );
		}

    /// <summary>
    /// Designer layout; the image keys set here are the operation words that ApplyGroupsChanges
    /// uses as ImageKey, with ADD_USER for add items.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LocalSecurityApply));
      this.statusStrip1 = new System.Windows.Forms.StatusStrip();
      this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
      this.Status = new System.Windows.Forms.ToolStripStatusLabel();
      this.imageList1 = new System.Windows.Forms.ImageList(this.components);
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
      this.LIST = new System.Windows.Forms.ListView();
      this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
      this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
      this.PG_TASKS = new System.Windows.Forms.ToolStripProgressBar();
      this.toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
      this.PG_REFRESH = new System.Windows.Forms.ToolStripProgressBar();
      this.statusStrip1.SuspendLayout();
      this.toolStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // statusStrip1
      // 
      this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel2,
            this.PG_TASKS,
            this.toolStripStatusLabel3,
            this.PG_REFRESH,
            this.toolStripStatusLabel1,
            this.Status});
      resources.ApplyResources(this.statusStrip1, "statusStrip1");
      this.statusStrip1.Name = "statusStrip1";
      this.toolStripStatusLabel1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
      this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
      resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
      this.Status.Name = "Status";
      resources.ApplyResources(this.Status, "Status");
      // 
      // imageList1
      // 
      this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
      this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
      this.imageList1.Images.SetKeyName(0, "ADD_USER");
      this.imageList1.Images.SetKeyName(1, "REMOVE");
      this.imageList1.Images.SetKeyName(2, "PASSWORD");
      this.imageList1.Images.SetKeyName(3, "LOCK");
      this.imageList1.Images.SetKeyName(4, "UNLOCK");
      this.imageList1.Images.SetKeyName(5, "RENAME");
      this.imageList1.Images.SetKeyName(6, "RENAME_GROUP");
      // 
      // toolStrip1
      // 
      this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton2});
      resources.ApplyResources(this.toolStrip1, "toolStrip1");
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Stretch = true;
      // 
      // toolStripButton2
      // 
      resources.ApplyResources(this.toolStripButton2, "toolStripButton2");
      this.toolStripButton2.Image = global::Domain_Watcher.Properties.Resources.Redo;
      this.toolStripButton2.Name = "toolStripButton2";
      this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
      // 
      // LIST
      // 
      this.LIST.CheckBoxes = true;
      this.LIST.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3});
      resources.ApplyResources(this.LIST, "LIST");
      this.LIST.LargeImageList = this.imageList1;
      this.LIST.Name = "LIST";
      this.LIST.SmallImageList = this.imageList1;
      this.LIST.Sorting = System.Windows.Forms.SortOrder.Ascending;
      this.LIST.UseCompatibleStateImageBehavior = false;
      this.LIST.View = System.Windows.Forms.View.Details;
      // 
      // columnHeader2
      // 
      resources.ApplyResources(this.columnHeader2, "columnHeader2");
      // 
      // columnHeader3
      // 
      resources.ApplyResources(this.columnHeader3, "columnHeader3");
      // 
      // toolStripStatusLabel2
      // 
      this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
      resources.ApplyResources(this.toolStripStatusLabel2, "toolStripStatusLabel2");
      // 
      // PG_TASKS
      // 
      this.PG_TASKS.Name = "PG_TASKS";
      resources.ApplyResources(this.PG_TASKS, "PG_TASKS");
      // 
      // toolStripStatusLabel3
      // 
      this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
      resources.ApplyResources(this.toolStripStatusLabel3, "toolStripStatusLabel3");
      // 
      // PG_REFRESH
      // 
      this.PG_REFRESH.Name = "PG_REFRESH";
      resources.ApplyResources(this.PG_REFRESH, "PG_REFRESH");
      // 
      // LocalSecurityApply
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.LIST);
      this.Controls.Add(this.toolStrip1);
      this.Controls.Add(this.statusStrip1);
      this.Name = "LocalSecurityApply";
      this.Load += new System.EventHandler(this.LocalSecurityApply_Load);
      this.statusStrip1.ResumeLayout(false);
      this.statusStrip1.PerformLayout();
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
