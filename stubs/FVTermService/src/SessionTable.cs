// Stand-in for the session table of the emulation service "FlyToolsSvr": allocatedSessions slots, the
// sessions by key, the server hold, pools and the change sequence the admin list requests use. One lock
// (Lock) guards the table and every session; host writes and stops pulse it for WaitForUpdate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FVTermLink;

namespace FVTermService
{
	public class SessionTable
	{
		public readonly object Lock = new object();
		public Settings settings;
		public Session[] slots;
		public Dictionary<string, Session> byKey = new Dictionary<string, Session>(StringComparer.OrdinalIgnoreCase);
		public bool onHold;
		private Random rnd = new Random();

		public SessionTable(Settings settings)
		{
			this.settings = settings;
			slots = new Session[Math.Max(1, settings.AllocatedSessions)];
		}

		public int Allocated
		{
			get { return slots.Length; }
		}

		public int Used
		{
			get { return byKey.Count; }
		}

		/// <summary>Changes the table size (setconfig); occupied slots are kept.</summary>
		public void Resize(int size)
		{
			int keep = 0;
			for (int i = 0; i < slots.Length; i++)
				if (slots[i] != null)
					keep = i + 1;
			Session[] n = new Session[Math.Max(1, Math.Max(size, keep))];
			Array.Copy(slots, n, Math.Min(slots.Length, n.Length));
			slots = n;
		}

		public Session ById(int id)
		{
			return id >= 1 && id <= slots.Length ? slots[id - 1] : null;
		}

		public Session Find(string key)
		{
			Session s;
			return key != null && byKey.TryGetValue(key, out s) ? s : null;
		}

		/// <summary>
		/// Starts a new session on the simulated host in a free slot (slot 0 = the first free one):
		/// RC_ONHOLD while the server is on hold, RC_NOHOST for a host not in Hosts, RC_TABLEFULL when no
		/// slot is free. Its key is "&lt;slot&gt;_&lt;8 hex digits&gt;": the callers take the slot from the
		/// part before '_'.
		/// </summary>
		public int Start(int slot, string hostName, string pool, string options, out Session session)
		{
			session = null;
			if (onHold)
				return RC.RC_ONHOLD;
			string host = string.IsNullOrEmpty(hostName) ? "default" : hostName;
			if (!settings.Hosts.Split(',', ';').Any(h => string.Equals(h.Trim(), host, StringComparison.OrdinalIgnoreCase)))
				return RC.RC_NOHOST;
			if (slot == 0)
				for (int i = 0; i < slots.Length && slot == 0; i++)
					if (slots[i] == null)
						slot = i + 1;
			if (slot < 1 || slot > slots.Length || slots[slot - 1] != null)
				return RC.RC_TABLEFULL;
			if (!string.IsNullOrEmpty(pool)) {
				int max;
				if (settings.PoolMax.TryGetValue(pool, out max) && max > 0 && PoolSessions(pool).Count >= max)
					return RC.RC_NOTAVAILABLE;
			}
			string key;
			do
				key = slot + "_" + rnd.Next(0x10000000, int.MaxValue).ToString("X8");
			while (byKey.ContainsKey(key));
			session = new Session(slot, key, hostName);
			session.tableLock = Lock;
			session.pool = string.IsNullOrEmpty(pool) ? null : pool;
			session.options = options;
			session.luName = "LU" + slot.ToString("00");
			session.sessionType = "TN3270";
			session.printFolder = Path.Combine(settings.PrintFolder, key);
			slots[slot - 1] = session;
			byKey[key] = session;
			session.StartHost(settings);
			Log.Write(key, "session", "started in slot " + slot + " on host " + session.hostName);
			System.Threading.Monitor.PulseAll(Lock);
			return RC.OK;
		}

		/// <summary>Ends a session: it leaves the table and its waiters are woken.</summary>
		public void Stop(Session s)
		{
			s.stopping = true;
			s.SetState("stopped");
			if (s.recorder != null)
				s.recorder.End();
			slots[s.id - 1] = null;
			byKey.Remove(s.key);
			Log.Write(s.key, "session", "stopped (slot " + s.id + ")");
			System.Threading.Monitor.PulseAll(Lock);
		}

		public List<Session> PoolSessions(string pool)
		{
			List<Session> l = new List<Session>();
			foreach (Session s in byKey.Values)
				if (s.pool != null && string.Equals(s.pool, pool, StringComparison.OrdinalIgnoreCase))
					l.Add(s);
			return l;
		}

		/// <summary>The sessions in slot order.</summary>
		public List<Session> All()
		{
			List<Session> l = new List<Session>();
			foreach (Session s in slots)
				if (s != null)
					l.Add(s);
			return l;
		}
	}
}
