/*
 * Drives the program end to end and also checks its parts one at a time. Here gives each test a
 * fresh temporary folder and finds the Store.xml that sits beside the test assembly. JobsTest
 * writes two computers as text files, with lines of the forms user:NAME:RID:FLAGS:PASSWORD,
 * group:NAME:RID and member:GROUP:NAME. It points DOMAIN_WATCHER_COMPUTERS at those files and
 * starts the form through Program.Start, and its tests then read the form's list, the rewritten
 * files and the saved store. RulesTest checks DBFile storage, the one-to-many links, SID
 * conversion and NetFunc, each on its own.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;

namespace Domain_Watcher.Tests
{
  static class Here
  {
    /// <summary>
    /// This is the folder of the assembly that holds Main. The tests expect a Store.xml there with
    /// group OFFICE as id 1, linked to PC1 and PC2.
    /// </summary>
    public static string Bin = Path.GetDirectoryName(typeof(Main).Assembly.Location);

    public static string TempFolder()
    {
      // The GUID in N form gives a new folder name on each call, so no two tests share files.
      string dir = Path.Combine(Path.GetTempPath(), "dw-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return dir;
    }
  }

  /// <summary>
  /// The review and the apply jobs, started as the program starts them, on two computers kept as
  /// files by the stand-in in stubs/.
  /// </summary>
  [TestFixture]
  public class JobsTest
  {
    private string dir, store;
    private LocalSecurityApply form;

    private static readonly string[] Items = {
      "ADMINISTRATORS=ALICE", "USERS=BOB=REMOVE", @"USERS=CORP\DAN",
      "PC1:PASSWORD|alice|Secret2", "PC2:LOCK|dave|", "PC2:UNLOCK|erin|", "PC2:RENAME|frank|francis",
      "PC2:RENAME_GROUP|Administrators|Admins", "PC2:LOCK|nobody|" };

    [SetUp]
    public void SetUp()
    {
      dir = Here.TempFolder();
      store = Path.Combine(dir, "Store.xml");
      // The store is copied because the apply run saves into it.
      File.Copy(Path.Combine(Here.Bin, "Store.xml"), store);
      File.WriteAllText(Path.Combine(dir, "PC1"),
        "user:alice:1001:513:a\nuser:bob:1002:513:b\ngroup:Administrators:544\ngroup:Users:545\n" +
        "member:Administrators:bob\nmember:Users:bob\n");
      File.WriteAllText(Path.Combine(dir, "PC2"),
        "user:dave:1003:513:d\nuser:erin:1004:531:e\nuser:frank:1005:513:f\n" +
        "group:Administrators:544\ngroup:Users:545\nmember:Users:dave\nmember:Users:CORP\\DAN\n");
      // NetFunc's calls find each computer's file in this folder by the computer's name, as the
      // PC9 failure in RulesTest shows.
      Environment.SetEnvironmentVariable("DOMAIN_WATCHER_COMPUTERS", dir);
      // The arguments are the store path, then the group OFFICE, then the items.
      string[] args = new string[Items.Length + 2];
      args[0] = store;
      args[1] = "OFFICE";
      Items.CopyTo(args, 2);
      // Start applies the item groups and queries PC1 and PC2, the computers the store links to
      // OFFICE, so the list is filled before any test runs.
      form = Program.Start(args);
    }

    [TearDown]
    public void TearDown()
    {
      form.Dispose();
      Directory.Delete(dir, true);
    }

    private ListView List { get { return (ListView)form.Controls["LIST"]; } }

    private string Listed(string computer)
    {
      ArrayList lines = new ArrayList();
      // Items are grouped by computer name, and each item's Tag holds its operation string.
      foreach (ListViewItem li in List.Groups[computer].Items)
        lines.Add(li.Text + " = " + li.Tag);
      // Ordinal order puts capitals first. RENAME_GROUP sorts before RENAME| because _ comes
      // before |, and both sort before Remove because E comes before e.
      lines.Sort(StringComparer.Ordinal);
      return string.Join("\n", (string[])lines.ToArray(typeof(string)));
    }

    private string[] Computer(string name)
    {
      string[] lines = File.ReadAllLines(Path.Combine(dir, name));
      Array.Sort(lines, StringComparer.Ordinal);
      return lines;
    }

    /// <summary>
    /// The rows of table that the store links to PC2, their columns joined by spaces, sorted.
    /// </summary>
    private static string Stored(DBFile db, string table, params string[] columns)
    {
      Hashtable pc2 = new Hashtable();
      pc2.Add("NAME", "PC2");
      ArrayList rows = new ArrayList();
      // Rows[0] throws if the store has no PC2. BuildOneToMany follows the link table from that PC
      // to rows of the given table.
      foreach (System.Data.DataRow row in db.BuildOneToMany("PC", table, (long)db.SELECT_WHERE_EQUALS("PC", pc2).Rows[0]["ID"]).Childs)
      {
        string[] values = new string[columns.Length];
        for (int i = 0; i < columns.Length; i++)
          values[i] = row[columns[i]].ToString();
        rows.Add(string.Join(" ", values));
      }
      rows.Sort(StringComparer.Ordinal);
      return string.Join("|", (string[])rows.ToArray(typeof(string)));
    }

    /// <summary>
    /// BOB sits in both PC1 groups, so two removals appear even though only the USERS item names
    /// him. ALICE, a PC1 user, is proposed for Administrators.
    /// </summary>
    [Test]
    public void ReviewListsWhatEachComputerNeeds()
    {
      // PC2 lacks a local user ALICE, so the plain name is not proposed there.
      Assert.AreEqual(
        "Add <ALICE> to <ADMINISTRATORS> = ADD|ALICE|ADMINISTRATORS\n" +
        @"Add <CORP\DAN> to <USERS> = ADD|CORP\DAN|USERS" + "\n" +
        "PASSWORD|alice|Secret2 = PASSWORD|alice|Secret2\n" +
        "Remove <BOB> from <ADMINISTRATORS> = REMOVE|BOB|ADMINISTRATORS\n" +
        "Remove <BOB> from <USERS> = REMOVE|BOB|USERS", Listed("PC1"));
      // CORP\DAN is already in Users on PC2, so nothing is proposed for him, while DAVE, whom no
      // item names, is proposed for removal.
      Assert.AreEqual(
        "LOCK|dave| = LOCK|dave|\n" +
        "LOCK|nobody| = LOCK|nobody|\n" +
        "RENAME_GROUP|Administrators|Admins = RENAME_GROUP|Administrators|Admins\n" +
        "RENAME|frank|francis = RENAME|frank|francis\n" +
        "Remove <DAVE> from <USERS> = REMOVE|DAVE|USERS\n" +
        "UNLOCK|erin| = UNLOCK|erin|", Listed("PC2"));
    }

    [Test]
    public void ApplyCarriesOutTheCheckedOperationsAndSavesTheInventory()
    {
      // The first item on the tool strip is taken to be the apply button.
      ToolStripItem apply = ((ToolStrip)form.Controls["toolStrip1"]).Items[0];
      // While the run waits, the button takes no second press.
      bool enabledWhileRunning = true;
      // BeginInvoke only queues the delegate, which runs when the form next pumps messages. If the
      // run never pumped messages while the button was disabled, the flag would stay true and the
      // test would fail.
      form.BeginInvoke(new MethodInvoker(delegate { enabledWhileRunning = apply.Enabled; }));
      apply.PerformClick();
      Assert.IsFalse(enabledWhileRunning);
      Assert.IsTrue(apply.Enabled);

      // Five PC1 operations plus six PC2 operations.
      Assert.AreEqual(11, List.Items.Count);
      foreach (ListViewItem li in List.Items)
        Assert.AreEqual(li.Text == "LOCK|nobody|" ? "NetUserGetInfo failed with error 2221" : "OK", li.SubItems[1].Text, li.Text);
      Assert.AreEqual(new string[] {
        "group:Administrators:544", "group:Users:545", "member:Administrators:alice", @"member:Users:CORP\DAN",
        "user:alice:1001:513:Secret2", "user:bob:1002:513:b" }, Computer("PC1"));
      // dave's flags move from 513 to 515 and erin's from 531 to 513. frank keeps id 1005 as
      // francis, and the renamed group keeps 544.
      Assert.AreEqual(new string[] {
        "group:Admins:544", "group:Users:545", @"member:Users:CORP\DAN",
        "user:dave:1003:515:d", "user:erin:1004:513:e", "user:francis:1005:513:f" }, Computer("PC2"));

      DBFile saved = new DBFile(store);
      saved.LOAD();
      // The run writes PC2's accounts back to the store, with LOCKED true only for dave. Group
      // names are stored in capitals, as ADMINS shows.
      Assert.AreEqual("dave 1003 True|erin 1004 False|francis 1005 False", Stored(saved, "USER", "NAME", "SID", "LOCKED"));
      Assert.AreEqual("ADMINS 544|USERS 545", Stored(saved, "USER_GROUP", "NAME", "SID"));
    }
  }
}

namespace Domain_Watcher.Tests
{
  [TestFixture]
  public class RulesTest
  {
    /// <summary>
    /// Builds the one-column match used to select, insert and delete rows by NAME.
    /// </summary>
    private static Hashtable Name(string name)
    {
      Hashtable h = new Hashtable();
      h.Add("NAME", name);
      return h;
    }

    [Test]
    public void StoreKeepsRowsAndKeysAcrossSaveAndLoad()
    {
      string dir = Here.TempFolder(), path = Path.Combine(dir, "Store.xml");
      File.Copy(Path.Combine(Here.Bin, "Store.xml"), path);
      DBFile db = new DBFile(path);
      db.LOAD();
      db.DELETE_WHERE("PC", Name("PC1"));
      db.INSERT_TO("PC", Name("PC3"));
      db.SAVE();

      DBFile again = new DBFile(path);
      again.LOAD();
      again.INSERT_TO("PC", Name("PC4"));
      // PC1 was deleted, yet after the reload the next key is 4, one past the highest key kept,
      // and ID comes back typed as long.
      Assert.AreEqual(4L, again.SELECT_MAX_INT64("PC", "ID"));
      Assert.AreEqual("PC2 PC3 PC4", Names(again.GET_TABLE("PC").Rows));
      Assert.AreEqual(typeof(long), again.GET_TABLE("PC").Columns["ID"].DataType);
      Directory.Delete(dir, true);
    }

    private static string Names(IEnumerable rows)
    {
      ArrayList names = new ArrayList();
      foreach (System.Data.DataRow row in rows)
        names.Add(row["NAME"]);
      return string.Join(" ", (string[])names.ToArray(typeof(string)));
    }

    [Test]
    public void OneToManyFollowsTheLinkTable()
    {
      DBFile db = new DBFile(Path.Combine(Here.Bin, "Store.xml"));
      db.LOAD();
      DBFile.OneToMany office = db.BuildOneToMany("GROUP", "PC", 1);
      Assert.AreEqual("PC1 PC2", Names(office.Childs));

      office.CreateChild(Name("PC3"), false);
      Assert.AreEqual("PC1 PC2 PC3", Names(office.Childs));
      // The new row gets the next key, 3, and is linked to OFFICE.
      Assert.AreEqual(3L, office.Childs[2]["ID"]);

      // Passing true removes only the link, so PC1 leaves the children but still counts among the
      // three PC rows.
      Assert.IsTrue(office.DeleteSelectedChild(office.Childs[0], true));
      Assert.AreEqual("PC2 PC3", Names(office.Childs));
      Assert.AreEqual(3, db.GET_TABLE("PC").Rows.Count);

      // PC2 is linked to OFFICE before LAB, and unlinking it from LAB keeps the link to OFFICE.
      db.INSERT_TO("GROUP", Name("LAB"));
      DBFile.OneToMany lab = db.BuildOneToMany("GROUP", "PC", 2);
      lab.CreateLink(2, true);
      Assert.IsTrue(lab.DeleteSelectedChild(lab.Childs[0], true));
      Assert.AreEqual(0, lab.ChildsCount);
      office.ReReadChilds();
      Assert.AreEqual("PC2 PC3", Names(office.Childs));

      // Passing false deletes the child rows themselves, so PC2 and PC3 leave the PC table and
      // only the unlinked PC1 stays.
      office.DeleteChilds(false);
      Assert.AreEqual("PC1", Names(db.GET_TABLE("PC").Rows));
      Assert.AreEqual(0, db.BuildOneToMany("GROUP", "PC", 1).ChildsCount);
      // An id with no GROUP row gives a null Me.
      Assert.IsNull(db.BuildOneToMany("GROUP", "PC", 9).Me);
    }

    [Test]
    public void SidBytesGiveTheSidString()
    {
      byte[] sid = { 1, 2, 0, 0, 0, 0, 0, 5, 21, 0, 0, 0, 0xE9, 3, 0, 0 };
      // The last four bytes are the little-endian sub-authority 0x03E9, which is 1001.
      Assert.AreEqual("S-1-5-21-1001", NetworkAPI.ConvertByteToStringSid(sid));
      byte[] tooShort = new byte[12];
      Array.Copy(sid, tooShort, 12);
      // The header declares two sub-authorities but only one fits in twelve bytes, and the
      // conversion then returns an empty string.
      Assert.AreEqual("", NetworkAPI.ConvertByteToStringSid(tooShort));
    }

    [Test]
    public void NetFuncReadsTheComputersAccounts()
    {
      string dir = Here.TempFolder();
      File.WriteAllText(Path.Combine(dir, "PC1"),
        "user:alice:1001:513:a\nuser:bob:1002:529:b\ngroup:Users:545\nmember:Users:alice\nmember:Users:CORP\\carol\n");
      Environment.SetEnvironmentVariable("DOMAIN_WATCHER_COMPUTERS", dir);
      NetFunc net = new NetFunc();

      Hashtable sids = net.GetUsersWithSIDs("PC1");
      Assert.AreEqual(2, sids.Count);
      // bob's id 1002 is the third field of his user line.
      Assert.AreEqual(1002L, sids["bob"]);
      Hashtable locked = net.GetUsersWithLocked("PC1");
      Assert.AreEqual(false, locked["alice"]);
      // bob's flags of 529 read as locked, and alice's 513 do not.
      Assert.AreEqual(true, locked["bob"]);
      Assert.AreEqual(545L, net.GetGroupsAndSIDsFromServer("PC1")["Users"]);
      // The \\PC1 form strips the PC1\ prefix from PC1's own accounts.
      Assert.AreEqual(new string[] { "alice", @"CORP\carol" }, net.GetGroupMembers("Users", @"\\PC1").ToArray());

      Exception ex = Assert.Throws<Exception>(delegate { net.GetUsersWithSIDs("PC9"); });
      // With no file for PC9 the enumeration returns 53, and Check turns that into this message.
      Assert.AreEqual("NetUserEnum failed with error 53", ex.Message);
      Directory.Delete(dir, true);
    }
  }
}
