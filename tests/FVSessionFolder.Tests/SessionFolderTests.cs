/*
 * Exercises the session-folder and transfer handlers over HTTP against the shared web app. Each
 * test first signs a new session on as its own user, so folders and transfer files of different
 * tests don't collide. SignOn empties the user's folder, starts and signs on a session through the
 * engine, and returns the key; every URL then carries that key after root.fvsf/ or xfer.fvsf/.
 * Upload, Delete and the shared Send and Post helpers block on their results and return the answer
 * body as text, which the tests match against the handler's JSON or messages.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using FVTermLink;
using Xunit;
using static SCTerm.Tests.WebApp;

namespace FVSessionFolder.Tests
{
	/// <summary>
	/// root.fvsf (session folders) and the transfer form of the handler, called as the browser client calls them,
	/// for a live session signed on to the simulated host. The user's folder is WebFoldersRoot (out/webfolders/) + user.
	/// </summary>
	[Collection("web app")]
	public class SessionFolderTests
	{
		/// <summary>
		/// One client serves all tests, with a 90 s timeout on each request.
		/// </summary>
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(90) };

		/// <summary>
		/// Starts a session on the engine the web app uses, signs on as user (typed into the sign-on screen) and gives
		/// the session key; the user's folder is emptied first.
		/// </summary>
		static string SignOn(string user)
		{
			// Deleting the folder gives each test an empty one; the handler creates it again the
			// first time it lists the user's folder.
			string folder = UserFolder(user);
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
			// The session key from Connect is what the .fvsf URLs carry.
			string key = EngineLink.Engine.Connect(new ConnectRequest { mode = "", hostName = "default" }).session.sessionKey;
			EngineLink.Engine.Disconnect(key, "reserve");
			// The user name is typed as keys and entered; PutKeys returns 0 when it takes them,
			// and the wait lets the host's next screen arrive before the user is checked.
			Assert.Equal(0, EngineLink.Engine.PutKeys(key, user + "[enter]"));
			EngineLink.Engine.WaitForUpdate(key, -1, 10000);
			string host = null;
			// GetSessionUser returning the typed name shows that the sign-on took hold; the host
			// name it also fills in is not used.
			Assert.Equal(user, EngineLink.Engine.GetSessionUser(key, ref host));
			return key;
		}

		static string UserFolder(string user)
		{
			// This must match where the handler keeps user folders, because tests write and check
			// files there directly.
			return Path.Combine(Root, "out", "webfolders", user);
		}

		static string Upload(string path, string name, string text, string type = null)
		{
			// The fields go as a multipart form. sf_action names the operation, and sf_type is
			// added only when given (the transfer upload passes FILE). The text travels as UTF-8
			// bytes in uplFile under the given file name.
			var form = new MultipartFormDataContent();
			form.Add(new StringContent("upload"), "sf_action");
			if (type != null)
				form.Add(new StringContent(type), "sf_type");
			form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(text)), "uplFile", name);
			return client.PostAsync(BaseUrl + path, form).Result.Content.ReadAsStringAsync().Result;
		}

		static string Delete(string path)
		{
			// A delete is an HTTP DELETE on the item's path; the answer body is returned whatever
			// the status code.
			return client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, BaseUrl + path)).Result.Content.ReadAsStringAsync().Result;
		}

		[Fact]
		public void BrowseUploadDownloadCreateAndDelete()
		{
			string root = "root.fvsf/" + SignOn("FOLDERS") + "/";
			// Folder ID 0 is the user's own folder, and the path after it names a subfolder or
			// file inside it.
			Assert.Equal("{\"status\":\"ok\"}", Post(root + "0/", null, "sf_action", "createFolder", "newFolderName", "docs"));
			Assert.Contains("File note.txt Uploaded successfully", Upload(root + "0/docs", "note.txt", "hello folder"));

			string list = Send(root);
			Assert.StartsWith("[{\"folderID\":0, \"folderTitle\":\"Web Folder for FOLDERS\",\"access\":\"RUCD\",\"children\":[{\"name\":\"docs\",\"type\":\"folder\"", list);
			// The size is 12 because "hello folder" is 12 bytes in UTF-8.
			Assert.Contains("\"children\":[{\"name\":\"note.txt\",\"type\":\"file\",\"size\":12,", Send(root + "0/docs"));
			// A GET on a file path returns the file's content instead of a listing.
			Assert.Equal("hello folder", Send(root + "0/docs/note.txt"));

			Assert.StartsWith("DELETED: ", Delete(root + "0/docs/note.txt"));
			Assert.False(File.Exists(Path.Combine(UserFolder("FOLDERS"), "docs", "note.txt")));
		}

		[Fact]
		public void ReservedFolderGrantsOnlyWhatTheMapSays()
		{
			// FVFolderMapping's default map makes "system" read-only ("R").
			string root = "root.fvsf/" + SignOn("RIGHTS") + "/";
			// The answer to the folder creation is not checked. terms.txt is written straight to
			// disk because uploads into this folder are refused.
			Post(root + "0/", null, "sf_action", "createFolder", "newFolderName", "system");
			File.WriteAllText(Path.Combine(UserFolder("RIGHTS"), "system", "terms.txt"), "read only");

			Assert.Equal("read only", Send(root + "0/system/terms.txt"));
			Assert.Contains("Sorry you do not have upload rights to the folder system", Upload(root + "0/system", "new.txt", "x"));
			Assert.Contains("You are not allowed to create folders in the folder system", Post(root + "0/system", null, "sf_action", "createFolder", "newFolderName", "sub"));
			Assert.EndsWith("cannot be deleted as it you are not authorized to delete from system.", Delete(root + "0/system/terms.txt"));
			// Only terms.txt remains, so the refused upload, folder creation and delete changed
			// nothing on disk.
			Assert.Equal(new[] { "terms.txt" }, Array.ConvertAll(Directory.GetFileSystemEntries(Path.Combine(UserFolder("RIGHTS"), "system")), Path.GetFileName));
		}

		[Fact]
		public void PathOutsideTheFolderIsRefused()
		{
			string root = "root.fvsf/" + SignOn("OUTSIDE") + "/";
			Assert.StartsWith("[{\"folderID\":0", Send(root));          // the user's folder now exists
			// The file sits in the webfolders folder, one level above the user's folder.
			File.WriteAllText(Path.Combine(UserFolder("OUTSIDE"), "..", "secret.txt"), "not yours");
			// %5C decodes to a backslash, so the request asks for ..\secret.txt. GetAsync is used
			// so the status code can be checked as well as the body.
			HttpResponseMessage answer = client.GetAsync(BaseUrl + root + "0/..%5Csecret.txt").Result;
			Assert.NotEqual(HttpStatusCode.OK, answer.StatusCode);
			Assert.DoesNotContain("not yours", answer.Content.ReadAsStringAsync().Result);
		}

		[Fact]
		public void TransferUploadReachesTheSessionsTransferFolder()
		{
			string key = SignOn("XFERUP");
			string xfersTo = Path.Combine(EngineLink.Engine.GetServerInfo().xferRootFolder, "xfersTo");
			Assert.Contains("File up.txt Uploaded successfully", Upload("xfer.fvsf/" + key + "/", "up.txt", "to host", "FILE"));
			// The file lands in xfersTo named Sess, then the key up to its first underscore, then
			// an underscore and the uploaded name; for a key 3_1a2b3c4d that gives Sess3_up.txt.
			Assert.Equal("to host", File.ReadAllText(Path.Combine(xfersTo, "Sess" + key.Split('_')[0] + "_up.txt")));
			// The upload also marks the session as ready to send.
			Assert.True(EngineLink.Engine.GetSession(key).xferSendReady);
		}

		[Fact]
		public void TransferDownloadIsRemovedFromTheFromFolder()
		{
			string key = SignOn("XFERDOWN");
			// Unlike the uploaded file's name, this one carries the whole key.
			string from = Path.Combine(EngineLink.Engine.GetServerInfo().xferRootFolder, "xfersFrom", "Sess" + key + "_down.txt");
			File.WriteAllText(from, "from host");
			// A key that belongs to no live session is refused, and the file stays in place.
			Assert.Contains("invalid or expired Session", Send("xfer.fvsf/9_00000000/Sess" + key + "_down.txt"));
			Assert.True(File.Exists(from));
			// With the real key the content downloads, and afterwards the file is gone from
			// xfersFrom.
			Assert.Equal("from host", Send("xfer.fvsf/" + key + "/Sess" + key + "_down.txt"));
			Assert.False(File.Exists(from));
		}
	}
}
