// Stand-in for the PELDEBEX server: in process, its store a folder where <folder>/<contact>/<file> is a scan sent to
// that contact. Per-user item state lives in memory; a timer polls the folder for scans received or removed and for
// the folder going away (disconnected) and coming back (reconnected).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.CustomException;
using PELDEBEX.ServerCluster.License;
using PELDEBEX.ServerCluster.Property;
using PELDEBEX.ServerCluster.Scan;

namespace PELDEBEX.ServerCluster
{
    public class LoginResult
    {
        public Guid UserId { get; set; }
        public Guid ContactId { get; set; }
    }

    public class AddressEntry
    {
        public Guid UserId { get; set; }
        public string Name { get; set; }
        public string Company { get; set; }
        public string Title { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
    }

    public class AddressBook
    {
        private readonly string m_file;
        private readonly List<AddressEntry> m_entries = new List<AddressEntry>();

        internal AddressBook(string file) { m_file = file; }

        public void Add(Guid userId, AddressEntry entry)
        {
            if (string.IsNullOrWhiteSpace(entry.Name))
                throw new ArgumentException("An address book entry needs a name.");
            entry.UserId = userId;
            m_entries.Add(entry);
            using (FileStream stream = File.Create(m_file))
                new XmlSerializer(typeof(List<AddressEntry>)).Serialize(stream, m_entries);
        }
    }

    public class Server : IScanDB, IItemNewDB, IDisposable
    {
        private class ItemState
        {
            public bool IsRead, IsKnown, IsRemoved;
            public string Comment;
            public Guid CommentId;
            public DateTime? Timestamp;
        }

        private readonly string m_folder;
        private readonly Dictionary<(Guid, Guid), ItemState> m_states = new Dictionary<(Guid, Guid), ItemState>();
        private readonly Timer m_timer;
        private HashSet<string> m_files;
        private volatile bool m_cancel;

        public Server(string folder)
        {
            m_folder = Path.GetFullPath(folder);
            AddressBook = new AddressBook(Path.Combine(m_folder, "addressbook.xml"));
            m_files = Files();
            m_timer = new Timer(Poll, null, 250, 250);
        }

        public event Action<ScanLong[]> ScanReceived;
        public event Action<Guid> ScanRemoved;
        public event Action Disconnected;
        public event Action Reconnected;
        public event EventHandler<FileTransferEventArgs> OnProgress;

        public IScanDB ScanDB => this;
        public IItemNewDB ItemNewDB => this;
        public AddressBook AddressBook { get; }
        public ClientLicense License { get; } = new ClientLicense();

        /// <summary>Sign-in stand-in: the user and contact ids follow from the name.</summary>
        public LoginResult Login(string name)
        {
            return new LoginResult { UserId = IdOf("user/" + name), ContactId = IdOf("contact/" + name) };
        }

        public IList<ScanUser> ReadAll(Guid userId, DateTime fromTimestamp)
        {
            lock (m_states)
            {
                return Files().Where(f => IdOf("user/" + Path.GetFileName(Path.GetDirectoryName(f))) == userId)
                    .Select(ScanOf).Select(s => (scan: s, state: State(userId, s.Id))).Where(p => !p.state.IsRemoved)
                    .Select(p => new ScanUser(p.scan)
                    {
                        Comment = p.state.Comment,
                        CommentId = p.state.CommentId,
                        ItemNewIsRead = p.state.IsRead,
                        ItemNewTimestamp = p.state.Timestamp ?? p.scan.TransferTime
                    })
                    .Where(s => s.ItemNewTimestamp > fromTimestamp).ToList();
            }
        }

        /// <summary>Copies the scan's file into a new temp folder in chunks, reporting progress.</summary>
        public string ReadPath(Guid id)
        {
            string source = Files().FirstOrDefault(f => ScanOf(f).Id == id) ?? throw new FileNotFoundException("The scan is no longer on the server.");
            string target = Path.Combine(Path.GetTempPath(), "peldebex-" + Guid.NewGuid(), Path.GetFileName(source));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            m_cancel = false;
            using (FileStream input = File.OpenRead(source))
            using (FileStream output = File.Create(target))
            {
                byte[] buffer = new byte[16 * 1024];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (m_cancel)
                        throw new FileTransferException(FileTransferException.ExceptionType.NOERROR, "The transfer was cancelled.");
                    output.Write(buffer, 0, read);
                    OnProgress?.Invoke(this, new FileTransferEventArgs(output.Length, input.Length, Path.GetFileName(source)));
                }
            }
            return target;
        }

        public void CancelFileUpload()
        {
            m_cancel = true;
        }

        public Scan.Scan Update(Scan.Scan scan, ItemNew itemNew)
        {
            lock (m_states)
            {
                ItemState state = State(itemNew.UserId, scan.Id);
                state.Comment = itemNew.Comment;
                state.CommentId = string.IsNullOrEmpty(itemNew.Comment) ? Guid.Empty : Guid.NewGuid();
                state.Timestamp = DateTime.UtcNow;
                return new Scan.Scan(scan) { Comment = state.Comment, CommentId = state.CommentId };
            }
        }

        public void Update(ItemNew itemNew)
        {
            lock (m_states)
            {
                ItemState state = State(itemNew.UserId, itemNew.ItemId);
                state.IsRead = itemNew.IsRead;
                state.IsKnown = itemNew.IsKnown;
                state.IsRemoved = itemNew.IsRemoved;
                state.Timestamp = DateTime.UtcNow;
            }
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }

        private ItemState State(Guid userId, Guid itemId)
        {
            if (!m_states.TryGetValue((userId, itemId), out ItemState state))
                m_states[(userId, itemId)] = state = new ItemState();
            return state;
        }

        private HashSet<string> Files()
        {
            return Directory.Exists(m_folder)
                ? new HashSet<string>(Directory.GetDirectories(m_folder).SelectMany(Directory.GetFiles))
                : null;
        }

        private static Scan.Scan ScanOf(string file)
        {
            FileInfo info = new FileInfo(file);
            string contact = info.Directory.Name;
            return new Scan.Scan
            {
                Id = IdOf("scan/" + contact + "/" + info.Name),
                FileName = info.Name,
                FileSize = info.Length,
                TransferTime = info.LastWriteTimeUtc,
                ScanFileType = info.Extension.Equals(".xml", StringComparison.OrdinalIgnoreCase) ? ScanType.BusinessCard : ScanType.Image,
                ToId = IdOf("contact/" + contact)
            };
        }

        private static Guid IdOf(string text)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        private void Poll(object state)
        {
            HashSet<string> files = Files();
            HashSet<string> old = m_files;
            m_files = files;
            if (files == null)
            {
                if (old != null)
                    Disconnected?.Invoke();
                return;
            }
            if (old == null)
            {
                Reconnected?.Invoke();
                return;
            }
            ScanLong[] added = files.Except(old).Select(f => new ScanLong(ScanOf(f))).ToArray();
            if (added.Length > 0)
                ScanReceived?.Invoke(added);
            foreach (string removed in old.Except(files))
                ScanRemoved?.Invoke(IdOf("scan/" + Path.GetFileName(Path.GetDirectoryName(removed)) + "/" + Path.GetFileName(removed)));
        }
    }
}
