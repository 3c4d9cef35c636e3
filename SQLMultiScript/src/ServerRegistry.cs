using System;
using System.Collections.Generic;
using ZalriLio.SQLMultiScript.Engine;
using ZalriLio.SQL.Shared;

/// <summary>Methods to handle the list of added servers</summary>
internal class ServerRegistry
{
	/// <summary>The names of the servers that were manually added to the list</summary>
	private List<string> addedServerNames;

	/// <summary>
	/// Created on first access; the engine's added-server list is read only once, at that point.
	/// </summary>
	private static ServerRegistry instance;

	/// <summary>The single shared instance</summary>
	public static ServerRegistry Instance
	{
		get
		{
			if (instance == null)
				instance = new ServerRegistry();
			return instance;
		}
	}

	private ServerRegistry()
	{
		// Field initializers run before the constructor body, so serverDict already exists
		// here although it is declared below.
		List<Server> addedServers = MultiScriptApplication.Application.AddedServers;
		addedServerNames = new List<string>(addedServers.Count);
		foreach (Server s in addedServers)
		{
			addedServerNames.Add(s.ServerName);
			serverDict[s.ServerName] = s;
		}
	}

	/// <summary>A dictionary of all of the servers, keyed by server name</summary>
	private Dictionary<string, Server> serverDict = new Dictionary<string, Server>();

	/// <summary>Thread safeness</summary>
	private object sync = new object();

	/// <summary>
	/// Adds a server to the manual list
	/// </summary>
	/// <param name="newServer">The server to add</param>
	/// <remarks>Doesn't save the list back to the engine</remarks>
	public void AddServer(Server newServer)
	{
		if (newServer == null)
			return;

		lock (sync)
		{
			if (!addedServerNames.Contains(newServer.ServerName))
				addedServerNames.Add(newServer.ServerName);

			// The names are kept sorted, so PersistAddedServers saves them in name order.
			addedServerNames.Sort();

			// Re-adding a known name replaces the stored Server object and leaves the name list
			// unchanged.
			if (!serverDict.ContainsKey(newServer.ServerName))
				serverDict.Add(newServer.ServerName, newServer);
			else
				serverDict[newServer.ServerName] = newServer;
		}
	}

	/// <summary>
	/// Saves the manual list back to the engine
	/// </summary>
	public void PersistAddedServers()
	{
		List<Server> servers;

		// copy to avoid altering list order
		lock (sync)
		{
			servers = new List<Server>(addedServerNames.Count);
			foreach (string serverName in addedServerNames)
			{
				// A name with no dictionary entry is left out of the saved list.
				if (serverDict.ContainsKey(serverName))
					servers.Add(serverDict[serverName]);
			}
		}
		MultiScriptApplication.Application.AddedServers = servers;
	}

	/// <summary>
	/// Refreshes the complete list of servers
	/// </summary>
	/// <param name="useOnlyFirstInstance">Only get the first instance of each machine that supports multiple instances (ignored otherwise)</param>
	public void RefreshServers(bool useOnlyFirstInstance)
	{
		// The lookup happens before the lock is taken, so other callers are not blocked while it
		// runs.
		string[] serverNames = SQLServerInstances.GetAvailable(useOnlyFirstInstance);
		Dictionary<string, Server> oldDict;

		lock (sync)
		{
			oldDict = new Dictionary<string, Server>(serverDict);
			serverDict.Clear();
			foreach (string serverName in serverNames)
			{
				// Server objects are reused for names found again, keeping their state. Names no
				// longer found are dropped unless they were added by hand.
				if (oldDict.ContainsKey(serverName))
					serverDict.Add(serverName, oldDict[serverName]);
				else
					serverDict.Add(serverName, new Server(serverName));
			}

			// add back any servers that were manually added to the list
			foreach (string serverName in addedServerNames)
			{
				if (!serverDict.ContainsKey(serverName))
				{
					if (oldDict.ContainsKey(serverName))
						serverDict.Add(serverName, oldDict[serverName]);
					else
						serverDict.Add(serverName, new Server(serverName));
				}
			}
		}
	}

	/// <summary>Gets whether or not a server has been manually added to the list</summary>
	/// <param name="server">The server to check for</param>
	/// <returns>True if the server has been manually added, false if not</returns>
	public bool ContainsServer(Server server)
	{
		bool result;
		lock (sync)
			result = addedServerNames.Contains(server.ServerName);

		return result;
	}

	/// <summary>
	/// Removes a server from the manual list 
	/// </summary>
	/// <param name="server">The server to remove</param>
	/// <remarks>Only works on servers that have been manually added; throws an exception otherwise (use 
	/// ContainsServer to check if you need to)</remarks>
	/// <exception cref="ArgumentException">The server has not been manually added</exception>
	public void RemoveServer(Server server)
	{
		if (!ContainsServer(server))
			throw new ArgumentException("Cannot remove server; not user added");

		lock (sync)
		{
			// A removed server can come back on the next RefreshServers if it is found again.
			addedServerNames.Remove(server.ServerName);
			serverDict.Remove(server.ServerName);
		}
	}

	/// <summary>All of the servers, sorted by name</summary>
	public List<Server> Servers
	{
		get
		{
			List<Server> servers;
			lock (sync)
				servers = new List<Server>(serverDict.Values);

			// Sorted on this caller's own copy, outside the lock.
			servers.Sort(delegate(Server left, Server right) { return left.ServerName.CompareTo(right.ServerName); });
			return servers;
		}
	}
}
