/*
 * Exercises the BrisaZa PowerShell cmdlets end to end. Each test builds a script and passes it to
 * Run, which runs it in a fresh PowerShell instance that first imports the module DLL. The test
 * then checks either the returned objects or the server.xml written under a per-test temporary
 * home. xUnit creates a new instance for each test, so m_home is a new GUID-named folder every
 * time, and Dispose removes it afterwards. WriteServerXml seeds one plain repository, one SAP
 * repository and one data source for the read-side tests. Job reads a single import job back from
 * disk by alias.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace BrisaZa.Tests
{
    /// <summary>
    /// Runs the cmdlets in PowerShell after Import-Module of the built net48 BrisaZa.dll, each test on its own home dir.
    /// </summary>
    public class CmdletTests : IDisposable
    {
        /// <summary>
        /// The module path comes from an assembly-level metadata attribute keyed BrisaZaDll. First
        /// throws if that attribute is missing, which breaks type initialization and so every test.
        /// GetFullPath makes the path absolute, so the Import-Module line in Run does not depend on
        /// the runspace's current location.
        /// </summary>
        private static readonly string m_dll = Path.GetFullPath(typeof(CmdletTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "BrisaZaDll").Value);

        /// <summary>
        /// The folder is not created here. Cmdlets or WriteServerXml create folders under it on
        /// demand, and Dispose deletes it only if it exists.
        /// </summary>
        private readonly string m_home = Path.Combine(Path.GetTempPath(), "brisaza-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// This is the file the cmdlets are expected to read and write when given -HomeDir $h:
        /// res/conf/server.xml beneath the home.
        /// </summary>
        private string ServerXml => Path.Combine(m_home, "res", "conf", "server.xml");

        public void Dispose()
        {
            // The guard is needed because tests that write nothing leave no folder. The recursive
            // delete also removes pkg, instances and out.
            if (Directory.Exists(m_home))
                Directory.Delete(m_home, true);
        }

        /// <summary>
        /// Runs the script with $h set to the home dir; fails on any PowerShell error.
        /// </summary>
        private Collection<PSObject> Run(string script)
        {
            using (PowerShell ps = PowerShell.Create())
            {
                // Exposes the home path to the script as $h, so scripts pass -HomeDir $h instead
                // of splicing the path into the script text.
                ps.Runspace.SessionStateProxy.SetVariable("h", m_home);
                // The import is the first statement of the same script, so every test's cmdlets
                // resolve from the built DLL.
                ps.AddScript("Import-Module '" + m_dll + "'\n" + script);
                Collection<PSObject> result = ps.Invoke();
                // Non-terminating errors do not make Invoke throw, so HadErrors is checked
                // explicitly and the error records, joined by newlines, become the failure
                // message. Warnings are not errors, which is why a test can merge stream 3 into
                // the output and still pass.
                Assert.False(ps.HadErrors, String.Join("\n", ps.Streams.Error));
                return result;
            }
        }

        private void WriteServerXml()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ServerXml));
            // A minimal config: one Repository with an endpoint, one SAPRepository whose
            // SAPRepositories list is comma separated, and one DataSource with a plain-text
            // password. The repository and data source tests depend on these exact values.
            File.WriteAllText(ServerXml, @"<ServerConfig>
  <Repositories>
    <Repository><AliasName>Archive</AliasName><EndPointURL>http://127.0.0.1:9090/ix</EndPointURL></Repository>
    <SAPRepository><AliasName>SAP1</AliasName><SAPRepositories>DMS,Invoices</SAPRepositories></SAPRepository>
  </Repositories>
  <DataSources>
    <DataSource><Name>crm</Name><JdbcUrl>jdbc:postgresql://127.0.0.1/crm</JdbcUrl><UserName>u</UserName><Password>plain</Password></DataSource>
  </DataSources>
</ServerConfig>");
        }

        private XElement Job(string alias)
        {
            // Single throws when no ImportDir, or more than one, has that Alias, so every caller
            // also checks uniqueness. This match is exact and case-sensitive, unlike the cmdlet
            // filters under test.
            return XDocument.Load(ServerXml).Descendants("ImportDir").Single(e => (string)e.Element("Alias") == alias);
        }

        [Fact]
        public void GetServerConfig_EmptyHomeIsBoundToServerXml()
        {
            // With no server.xml present, the cmdlet still returns one config bound to the
            // expected path, with no import directories. BaseObject unwraps the PSObject so that
            // dynamic member access reaches the .NET properties.
            dynamic c = Run("Get-DDIServerConfig -HomeDir $h").Single().BaseObject;

            Assert.Equal(ServerXml, (string)c.FileName);
            Assert.Empty(c.ImportDirectories);
        }

        [Fact]
        public void SetImportDir_IsSavedToServerXml()
        {
            // A new alias makes Set-DDIImportDir create the job and write it to disk at once, with
            // no commit step.
            Run("Set-DDIImportDir -HomeDir $h -Alias Scan -Path /data/scan -Enabled $true -RepositoryId Archive -Description 'Scanner'");

            XElement job = Job("Scan");
            Assert.Equal("/data/scan", (string)job.Element("Path"));
            Assert.Equal("Archive", (string)job.Element("RepositoryID"));
            // The explicit bool conversion of XElement parses xs:boolean text, so Enabled must be
            // stored as true/false or 1/0.
            Assert.True((bool)job.Element("Enabled"));
        }

        [Fact]
        public void GetImportJob_Filters()
        {
            // Two jobs are created, and Mail gets an EWS download action piped in. Mail's
            // LastModified is then changed and committed. Each later line emits one string:
            // 'INBOX' matches both descriptions regardless of case, 'scan' finds Scan, the
            // LastModified filter and the action-type filter each pick only Mail, and combining
            // all filters gives 0 because no job is both alias Scan and holds an EWS action.
            var aliases = Run(@"Set-DDIImportDir -HomeDir $h -Alias Scan -Description 'Scanner inbox'
New-DDIEWSDownloadAction -EWSUrl https://127.0.0.1/ews | Set-DDIImportDir -HomeDir $h -Alias Mail -Description 'Mail inbox'
$j = Select-DDIImportJob -HomeDir $h Mail; $j.LastModified = [datetime]'2024-05-01'; Import-DDIImportJob -HomeDir $h -Job $j -Commit | Out-Null
(Get-DDIImportJob -HomeDir $h -Description INBOX).Alias -join ','
(Get-DDIImportJob -HomeDir $h -AliasName scan).Alias
(Get-DDIImportJob -HomeDir $h -LastModified ([datetime]'2024-04-01')).Alias
(Get-DDIImportJob -HomeDir $h -ImportAction EWSDownloadAction).Alias
@(Get-DDIImportJob -HomeDir $h -Description inbox -ImportAction EWSDownloadAction -AliasName Scan).Count").Select(o => o.ToString());

            // The expected strings line up with the five output lines in order. Wrapping the last
            // query in @() makes Count yield 0 even when nothing matches.
            Assert.Equal(new[] { "Scan,Mail", "Scan", "Mail", "Mail", "0" }, aliases);
        }

        [Fact]
        public void ImportImportJob_SavesOnlyWithCommit()
        {
            // Other exists first, so the file holds two jobs. Scan's description is edited and
            // imported without -Commit, and that must leave the file unchanged.
            Run(@"Set-DDIImportDir -HomeDir $h -Alias Other; Set-DDIImportDir -HomeDir $h -Alias Scan -Description old
$j = Get-DDIImportJob -HomeDir $h -AliasName Scan
$j.Description = 'uncommitted'; Import-DDIImportJob -HomeDir $h -Job $j | Out-Null");
            Assert.Equal("old", (string)Job("Scan").Element("Description"));

            // This run commits with the alias changed as well. The edited job must replace Scan
            // rather than be added next to it.
            Run(@"$j = Get-DDIImportJob -HomeDir $h -AliasName Scan
$j.Description = 'committed'; $j.Alias = 'Scan2'; Import-DDIImportJob -HomeDir $h -Job $j -Commit | Out-Null");
            Assert.Equal("committed", (string)Job("Scan2").Element("Description"));
            // Descendants returns document order, so this checks both that no Scan entry remains
            // and that the replaced job keeps its position after Other.
            Assert.Equal(new[] { "Other", "Scan2" }, XDocument.Load(ServerXml).Descendants("Alias").Select(e => e.Value));
        }

        [Fact]
        public void CopyImportJob_AddsCopyWithNewId_NotOverATakenName()
        {
            // Source and target aliases are positional. A to C adds a copy, while A to B targets
            // an alias that is already taken; Run's error check shows that the second copy
            // produces no error record.
            Run(@"Set-DDIImportDir -HomeDir $h -Alias A -Path /in/a
Set-DDIImportDir -HomeDir $h -Alias B -Path /in/b
Copy-DDIImportJob -HomeDir $h A C
Copy-DDIImportJob -HomeDir $h A B");

            Assert.Equal("/in/a", (string)Job("C").Element("Path"));
            // The copy gets its own Id rather than reusing the source's.
            Assert.NotEqual((string)Job("A").Element("Id"), (string)Job("C").Element("Id"));
            // B still has its own path, so copying onto a taken alias leaves the existing job
            // untouched.
            Assert.Equal("/in/b", (string)Job("B").Element("Path"));
        }

        [Fact]
        public void SelectImportJob_WritesTheJobWithThatAlias()
        {
            // The alias is given positionally in lower case. The result is a PSObject, so
            // Properties reads the adapted Path property.
            var job = Run("Set-DDIImportDir -HomeDir $h -Alias Scan -Path /in; Select-DDIImportJob -HomeDir $h scan").Single();

            Assert.Equal("/in", job.Properties["Path"].Value);
        }

        [Fact]
        public void GetRepository_ByTypeAndAlias()
        {
            WriteServerXml();

            // Five output lines: all repositories joined in file order; one type switch returning
            // only the plain repository; the other switch returning only the SAP one; 'invoices'
            // finding SAP1 through an entry in its SAPRepositories list; and 0 because a type
            // switch still excludes SAP1 even when the alias matches.
            var names = Run(@"(Get-DDIRepository -HomeDir $h).AliasName -join ','
(Get-DDIRepository -HomeDir $h -ELO).AliasName
(Get-DDIRepository -HomeDir $h -SAP).AliasName
(Get-DDIRepository -HomeDir $h -AliasName invoices).AliasName
@(Get-DDIRepository -HomeDir $h -ELO -AliasName Invoices).Count").Select(o => o.ToString());

            Assert.Equal(new[] { "Archive,SAP1", "Archive", "SAP1", "SAP1", "0" }, names);
        }

        [Fact]
        public void SetRepository_ChangesEndPointAndUser()
        {
            WriteServerXml();

            // The lower-case alias 'archive' still finds Archive. The returned object carries the
            // new endpoint, user and password exactly as given.
            var repo = Run("Set-DDIRepository -HomeDir $h -AliasName archive -EndPointURL http://127.0.0.1:8080/ix -UserName admin -Password s3cret").Single();

            Assert.Equal("http://127.0.0.1:8080/ix", repo.Properties["EndPointURL"].Value);
            Assert.Equal("admin", repo.Properties["UserName"].Value);
            Assert.Equal("s3cret", repo.Properties["Password"].Value);
            // 3>&1 merges the warning stream into the output, so the not-found message becomes the
            // single result. Because it is a warning, Run's HadErrors check still passes.
            Assert.Equal("No repository found with alias name missing", Run("Set-DDIRepository -HomeDir $h -AliasName missing -UserName x 3>&1").Single().ToString());
        }

        [Fact]
        public void GetDataSource_ByName()
        {
            WriteServerXml();

            // The name 'CRM' finds the data source stored as 'crm', and its password comes back as
            // the stored plain text.
            var ds = Run("Get-DDIDataSource -HomeDir $h -Name CRM").Single();

            Assert.Equal("jdbc:postgresql://127.0.0.1/crm", ds.Properties["JdbcUrl"].Value);
            Assert.Equal("plain", ds.Properties["Password"].Value);
        }

        [Fact]
        public void EwsDownloadAction_AttachedWithEncryptedPassword()
        {
            // The new action is piped into Set-DDIImportDir, which attaches it to job Mail. The
            // last line reads the password back through Get-DDIImportJob, and that must return the
            // clear text.
            var password = Run(@"New-DDIEWSDownloadAction -EWSUrl https://127.0.0.1/ews -Mailbox in@example.org -Password secret -MaxItems 5 -Attachments $true |
    Set-DDIImportDir -HomeDir $h -Alias Mail
(Get-DDIImportJob -HomeDir $h -AliasName Mail).Actions[0].Password").Single();

            // Single also confirms that exactly one action was attached.
            XElement action = Job("Mail").Element("Actions").Elements().Single();
            Assert.Equal("in@example.org", (string)action.Element("Mailbox"));
            Assert.Equal("5", (string)action.Element("MaxItems"));
            // Only the {AES} prefix of the stored value is checked. The ciphertext itself is never
            // compared, because the readback on the next line proves that it decrypts.
            Assert.StartsWith("{AES}", (string)action.Element("Password"));
            Assert.Equal("secret", password.ToString());
        }

        [Fact]
        public void MetaDocument_FromRowTablesAndHashtable_ReadBack()
        {
            // Builds the inputs in PowerShell. Table Items has int, decimal and untyped columns,
            // and its second row's Note is DBNull. A separate table supplies row $r with a string
            // and a DateTime, and a hashtable adds Count = 7. The cmdlet writes one XML into
            // $h/out, and Get-DDIMetaDocument reads back the only XML file found there.
            dynamic doc = Run(@"$t = New-Object System.Data.DataTable 'Items'
[void]$t.Columns.Add('Pos', [int]); [void]$t.Columns.Add('Price', [decimal]); [void]$t.Columns.Add('Note')
[void]$t.Rows.Add(1, 9.5, 'a'); [void]$t.Rows.Add(2, 3, [DBNull]::Value)
$m = New-Object System.Data.DataTable; [void]$m.Columns.Add('Customer'); [void]$m.Columns.Add('Date', [datetime])
$r = $m.Rows.Add('ACME', [datetime]'2024-01-31')
New-DDIMetaDocument -Row $r -Tables $t -Metadata @{ Count = 7 } -ShortName Invoice -Date ([datetime]'2024-02-01') -DocFile inv.pdf -OutputDir ""$h/out"" | Out-Null
Get-DDIMetaDocument -FileName (Get-ChildItem ""$h/out/*.xml"").FullName").Single().BaseObject;

            Assert.Equal("Invoice", (string)doc.ShortName);
            // DateString is the -Date value written as year, month and day digits with no
            // separators.
            Assert.Equal("20240201", (string)doc.DateString);
            Assert.Equal("inv.pdf", (string)doc.DocFile);
            // Each metadata entry becomes a 'Type:Value' string keyed by name. ToDictionary throws
            // on a repeated name, so this also checks that each key appears once.
            var keys = ((System.Collections.IEnumerable)doc.Metadata).Cast<dynamic>().ToDictionary(k => (string)k.Name, k => (string)k.Type + ":" + (string)k.Value);
            // Types are chosen from the .NET value: the row's string becomes String, its DateTime
            // becomes Date in compact digits, and the hashtable's int becomes Integer.
            Assert.Equal("String:ACME", keys["Customer"]);
            Assert.Equal("Date:20240131", keys["Date"]);
            Assert.Equal("Integer:7", keys["Count"]);
            dynamic rows = doc.Tables[0].Rows;
            // Values[1] is the Price column, and the decimal 9.5 is written as type Decimal with
            // value 9.5.
            Assert.Equal("Decimal:9.5", (string)rows[0].Values[1].Type + ":" + (string)rows[0].Values[1].Value);
            // The second row has three cells, yet only 2 values are written: the DBNull Note is
            // left out rather than written as empty.
            Assert.Equal(2, (int)rows[1].Values.Count);
        }

        [Fact]
        public void MetaDocument_FromSord_DownloadsDocVersion()
        {
            // Binding a TcpListener to port 0 lets the OS assign a free loopback port. That port
            // is read and then released for HttpListener to use.
            int port;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (HttpListener http = new HttpListener())
            {
                // HttpListener prefixes must end with a slash.
                http.Prefixes.Add("http://127.0.0.1:" + port + "/");
                http.Start();
                // Answers exactly one request in the background with a small body, then closes the
                // response. The task is not awaited; disposing the listener ends it if no request
                // comes.
                Task.Run(async () =>
                {
                    HttpListenerContext ctx = await http.GetContextAsync();
                    byte[] body = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 test");
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                });

                // Loads the client assembly that sits beside the module DLL and builds a Sord with
                // three keys: CUST, mapped to Customer; EMPTY, with no data; and SKIP, mapped to
                // an empty name. Its docVersion URL points at the local listener.
                dynamic doc = Run(@"Add-Type -Path (Join-Path (Split-Path (Get-Module BrisaZa).Path) EloixClient.dll)
$s = New-Object EloixClient.IndexServer.Sord
$s.guid = '(1234)'; $s.name = 'Invoice 4/2024'; $s.desc = 'memo'; $s.maskName = 'Invoice'; $s.XDateIso = '20240131'
$k1 = New-Object EloixClient.IndexServer.ObjKey; $k1.name = 'CUST'; $k1.data = @('ACME')
$k2 = New-Object EloixClient.IndexServer.ObjKey; $k2.name = 'EMPTY'; $k2.data = @()
$k3 = New-Object EloixClient.IndexServer.ObjKey; $k3.name = 'SKIP'; $k3.data = @('x')
$s.objKeys = @($k1, $k2, $k3)
$s.docVersion = New-Object EloixClient.IndexServer.DocVersion; $s.docVersion.url = 'http://127.0.0.1:" + port + @"/doc'; $s.docVersion.ext = 'pdf'
New-DDIMetaDocument -Sord $s -MetaMappings @{ CUST = 'Customer'; SKIP = '' } -OutputDir ""$h/out"" | Out-Null
Get-DDIMetaDocument -FileName ""$h/out/Export_(1234).xml""").Single().BaseObject;

                // The downloaded file is named guid, underscore, name with '/' turned into '_',
                // then the version's extension: '(1234)' + '_' + 'Invoice 4_2024' + '.pdf'.
                Assert.Equal("%PDF-1.4 test", File.ReadAllText(Path.Combine(m_home, "out", "(1234)_Invoice 4_2024.pdf")));
                Assert.Equal("(1234)_Invoice 4_2024.pdf", (string)doc.FileName);
                // AltFile is the same name without the guid prefix.
                Assert.Equal("Invoice 4_2024.pdf", (string)doc.AltFile);
                Assert.Equal("Invoice", (string)doc.MaskId);
                Assert.Equal(new DateTime(2024, 1, 31), (DateTime?)doc.Date);
                // Only Customer=ACME remains. EMPTY, which has no mapping and no data, and SKIP,
                // which is mapped to an empty name, are both absent.
                Assert.Equal("Customer=ACME", String.Join(",", ((System.Collections.IEnumerable)doc.Metadata).Cast<dynamic>().Select(k => (string)k.Name + "=" + (string)k.Value)));
            }
        }

        [Fact]
        public void SetFunctionalRole_SavedWithBackup()
        {
            // The second call passes -MakeBackupOnSave, so the previous file goes to
            // server.xml.bak. The backup therefore holds the first role, and server.xml holds the
            // second.
            Run("Set-DDIFunctionalRole -HomeDir $h -Name Import; Set-DDIFunctionalRole -HomeDir $h -Name Archive -MakeBackupOnSave $true");

            Assert.Equal("Archive", (string)XDocument.Load(ServerXml).Root.Element("FunctionalRole"));
            Assert.Equal("Import", (string)XDocument.Load(ServerXml + ".bak").Root.Element("FunctionalRole"));
        }

        [Fact]
        public void NewServiceInstance_FromLocalZip_LeavesOutBinAndLib()
        {
            // Each of bin, lib and res/conf gets an f.txt whose text is its own folder name, so
            // the content check can tell which file was extracted.
            string src = Path.Combine(m_home, "pkg");
            foreach (string dir in new[] { "bin", "lib", "res/conf" })
            {
                Directory.CreateDirectory(Path.Combine(src, dir));
                File.WriteAllText(Path.Combine(src, dir, "f.txt"), dir);
            }
            // The zip is written next to pkg under the home, not inside the folder being zipped.
            ZipFile.CreateFromDirectory(src, Path.Combine(m_home, "pkg.zip"));

            // A local path is accepted as PackageUrl. The escaped double quotes let PowerShell
            // expand $h inside it.
            Run("New-DDIServiceInstance -HomeDir $h -InstanceName test -PackageUrl \"$h/pkg.zip\"");

            string inst = Path.Combine(m_home, "instances", "test");
            Assert.Equal("res/conf", File.ReadAllText(Path.Combine(inst, "res", "conf", "f.txt")));
            // The bin and lib entries are skipped during extraction, so the instance holds only
            // res/conf.
            Assert.False(Directory.Exists(Path.Combine(inst, "bin")));
            Assert.False(Directory.Exists(Path.Combine(inst, "lib")));
        }
    }
}
