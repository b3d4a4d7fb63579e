/*
 * Holds one attachment's metadata and its payload, which may be a COM IStream, a COM IStorage, a
 * managed Stream or a byte array, and writes that payload out. Setting AttachmentData also sets
 * Size from the payload. SaveToFile sends stream-like payloads through SaveToStream. For an
 * IStorage payload it instead builds a compound file holding a copy of the storage plus a name-id
 * substorage taken through Parent. Dispose releases the parent storage and the payload according
 * to its kind.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Belveza.Runtime.InteropServices.MAPI
{
	public class MAPIAttachment : MAPIObject, System.IDisposable
	{
		#region fields

		private object m_attachmentData=null;
		private string m_displayName=string.Empty;
		private string m_fileName=string.Empty;
		private string m_longFileName=string.Empty;
		private IStorage m_parentStorage=null;
		private	int m_index=0;
		private int m_size=0;
		private string m_mimeTag=string.Empty;
		private MAPIAttachmentCollection m_parent=null;

		#endregion

		#region properties

		public object AttachmentData 
		{
			get {
				return m_attachmentData;
			}
			set {
				m_attachmentData=value;

				System.Runtime.InteropServices.ComTypes.STATSTG statstg;

				// cbSize starts at 0, so a managed Stream, null or any other value gives a Size of
				// 0. For example, a 1500-byte array gives 1500. The int cast below truncates sizes
				// beyond int range.
				statstg.cbSize=0;
				if(m_attachmentData is IStream) {
					((IStream)m_attachmentData).Stat(out statstg, 0);
				}
				else if(m_attachmentData is IStorage) {
					((IStorage)m_attachmentData).Stat(out statstg, 0);
				}
				else if(m_attachmentData is byte[]) {
					statstg.cbSize=((byte[])m_attachmentData).Length;
				}

				m_size=(int)statstg.cbSize;
			}
		}
		public string DisplayName
		{
			get {return m_displayName;}
			set {m_displayName=value;}
		}
		public string FileName
		{
			get {return m_fileName;}
			set {m_fileName=value;}
		}
		public int Index
		{
			get {return m_index;}
			set {m_index=value;}
		}
		public string LongFileName 
		{
			get {
				return m_longFileName;
			}
			set {
				m_longFileName=value;
			}
		}
		public string MIMETag 
		{
			get {
				return m_mimeTag;
			}
			set {
				m_mimeTag=value;
			}
		}
		internal IStorage ParentStorage
		{
			get {return m_parentStorage;}
			set {m_parentStorage=value;}
		}
		public MAPIAttachmentCollection Parent
		{
			get {return m_parent;}
			set {m_parent=value;}
		}
		public int Size
		{
			get {return m_size;}
			set {m_size=value;}
		}

		#endregion

		#region methods

		public void Dispose()
		{
			// The parent storage is released and cleared so a second Dispose call skips it.
			if(m_parentStorage!=null) {
				Marshal.ReleaseComObject(m_parentStorage);
				m_parentStorage=null;
			}
			if(m_attachmentData!=null) {
				if(m_attachmentData is System.IO.Stream) {
					((System.IO.Stream)m_attachmentData).Dispose();
				}
				else if(m_attachmentData is byte[]) {
					m_attachmentData=null;
				}
				else
				{
					// Payloads other than managed streams and arrays, such as IStream or IStorage,
					// are released as COM objects.
					Marshal.ReleaseComObject(m_attachmentData);
				}
				m_attachmentData=null;
			}
		}
		public void SaveToFile(string fileName) {
			if(m_attachmentData==null)
				return;

			// These kinds are copied byte for byte. FileMode.Create replaces an existing file of
			// the same name.
			if((m_attachmentData is IStream)||(m_attachmentData is System.IO.Stream)||(m_attachmentData is byte[])) {
				using(System.IO.FileStream stm=new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write)) {
					SaveToStream(stm);
				}
			}
			else if((m_attachmentData is IStorage)) {
				IStorage storage=null;
				IStorage nameIdStorage=null;

				Guid iid = typeof(IStorage).GUID;
				// Create the destination storage.
				int hresult=APIWrapper.StgCreateStorageEx(
					fileName,
					STGM.READWRITE | STGM.SHARE_EXCLUSIVE | STGM.CREATE,
					STGFMT.STGFMT_DOCFILE,
					0,
					IntPtr.Zero,
					IntPtr.Zero,
					ref iid,
					out storage);
				// STGM.CREATE replaces an existing file, and a failing HRESULT is raised here as
				// an exception before any copying.
				Marshal.ThrowExceptionForHR(hresult);

				// Copy attachment storage in to destination storage.
				((IStorage)m_attachmentData).CopyTo(
					0,
					IntPtr.Zero,
					IntPtr.Zero,
					storage);
				storage.Commit(0);
				
				// Add in the __nameid_version1.0 storage.
				storage.CreateStorage(
					"__nameid_version1.0", 
					STGM.READWRITE | STGM.SHARE_EXCLUSIVE, 
					0,
					0, 
					out nameIdStorage);
				
				// This needs Parent and its own Parent to be set. Otherwise this line throws,
				// leaving the new storage unreleased.
				m_parent.Parent.NameIDStorage.CopyTo(
					0,
					IntPtr.Zero,
					IntPtr.Zero,
					nameIdStorage);
				
				nameIdStorage.Commit(0);
				Marshal.ReleaseComObject(nameIdStorage);
				Marshal.ReleaseComObject(storage);
			}
		}
		public void SaveToStream(System.IO.Stream stm) {
			if(m_attachmentData==null)
				return;

			if(m_attachmentData is IStream)
			{
				// Rewinding to the start lets repeated saves write the whole payload rather than
				// only the bytes after the last read.
				long pos=0;
				long dummy=0;

				((IStream)m_attachmentData).Seek(pos,0,out dummy);
				// Copies in 256-byte chunks until Read reports zero bytes, writing only the count
				// actually read.
				byte[] buffer=new byte[256];

				while(true)
				{
					uint dwBytesRead=0;

					((IStream)m_attachmentData).Read(buffer,256,out dwBytesRead);
					if(dwBytesRead==0)
						break;
					stm.Write(buffer,0,(int)dwBytesRead);
				}
			}
			else if(m_attachmentData is System.IO.Stream) {
				System.IO.Stream stream=(System.IO.Stream)m_attachmentData;
				// Seeking to the start requires a seekable stream; a non-seekable one throws here.
				stream.Seek(0,SeekOrigin.Begin);

				byte[] data=new byte[4096];
				while(true)
				{
					int nCount=stream.Read(data,0,data.Length);
					if(nCount<=0)
						break;
					stm.Write(data,0,nCount);
				}
			}
			else if(m_attachmentData is byte[]) {
				stm.Write((byte[])m_attachmentData,0,((byte[])m_attachmentData).Length);
			}
			else if(m_attachmentData is IStorage) {
				// A storage has no single byte stream, so only SaveToFile can write it.
				throw new Exception("Cannnot transfer IStorage to a managed stream");
			}
			stm.Flush();
		}

		#endregion

		public override string ToString()
		{
			// Returns an empty string when no long file name was set.
			return m_longFileName;
		}

        public string ContentDisposition { get; set; }
	}
}
