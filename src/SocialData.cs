/*
 * Keeps friends, received and sent invites, blocked names and platoon members as in-memory name
 * lists. Each list is stored in PlayerPrefs as one ';'-joined string. Every public change cleans
 * or matches the name, checks the lists' rules, edits the lists and saves. Save does nothing until
 * Load has run, and the first Load on a device seeds two sample invites.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Друзья, приглашения, чёрный список и взвод — локально в PlayerPrefs.
public static class SocialData
{
    public const int PlatoonMax = 3;

    public static readonly List<string> Friends = new List<string>();
    public static readonly List<string> Invites = new List<string>();
    public static readonly List<string> Sent = new List<string>();
    public static readonly List<string> Blocked = new List<string>();
    public static readonly List<string> Platoon = new List<string>();

    static bool loaded;

    static List<string> FromPrefs(string key)
    {
        List<string> result = new List<string>();
        string raw = PlayerPrefs.GetString(key, "");
        if (!string.IsNullOrEmpty(raw))
        {
            // Empty or blank parts are dropped, so "a;;b" loads as two names.
            foreach (string part in raw.Split(new[] { ';' }, StringSplitOptions.None))
            {
                if (!string.IsNullOrWhiteSpace(part))
                    result.Add(part);
            }
        }
        return result;
    }

    static void Fill(List<string> dst, string key)
    {
        // Clearing first stops a repeated Load from duplicating entries.
        dst.Clear();
        dst.AddRange(FromPrefs(key));
    }

    public static void Load()
    {
        Fill(Friends, "soc_friends");
        Fill(Invites, "soc_invites");
        Fill(Sent, "soc_sent");
        Fill(Blocked, "soc_blocked");
        Fill(Platoon, "soc_platoon");
        loaded = true;

        // The soc_seed1 flag makes the seeding run only once, and the sample invites are added
        // only if no invites are stored.
        if (PlayerPrefs.GetInt("soc_seed1", 0) == 0)
        {
            if (Invites.Count == 0)
            {
                Invites.Add("Vasya_T34");
                Invites.Add("StalnoyKaput");
            }
            PlayerPrefs.SetInt("soc_seed1", 1);
            Save();
        }
    }

    public static void Save()
    {
        if (!loaded)
            return;
        PlayerPrefs.SetString("soc_friends", string.Join(";", Friends));
        PlayerPrefs.SetString("soc_invites", string.Join(";", Invites));
        PlayerPrefs.SetString("soc_sent", string.Join(";", Sent));
        PlayerPrefs.SetString("soc_blocked", string.Join(";", Blocked));
        PlayerPrefs.SetString("soc_platoon", string.Join(";", Platoon));
        PlayerPrefs.Save();
    }

    static string Clean(string name)
    {
        // Null or blank names become null, which callers reject; other names are trimmed, so " abc
        // " is stored as "abc".
        if (string.IsNullOrWhiteSpace(name))
            return null;
        return name.Trim();
    }

    public static void AddFriend(string name)
    {
        name = Clean(name);
        // Blocked names can't become friends, and a new friend no longer shows as a pending
        // invite.
        if (name == null || Blocked.Contains(name) || Friends.Contains(name))
            return;
        Friends.Add(name);
        Invites.Remove(name);
        Save();
    }

    public static void RemoveFriend(string name)
    {
        // Removal methods don't trim, so the name must match the stored entry exactly.
        if (Friends.Remove(name))
            Save();
    }

    public static void SendInvite(string name)
    {
        name = Clean(name);
        if (name == null || Sent.Contains(name) || Friends.Contains(name) || Blocked.Contains(name))
            return;
        Sent.Add(name);
        Save();
    }

    public static void CancelSent(string name)
    {
        if (Sent.Remove(name))
            Save();
    }

    public static void AcceptInvite(string name)
    {
        // The invite is dropped first, and then AddFriend applies its own checks.
        Invites.Remove(name);
        AddFriend(name);
    }

    public static void DeclineInvite(string name)
    {
        if (Invites.Remove(name))
            Save();
    }

    public static void Block(string name)
    {
        name = Clean(name);
        if (name == null)
            return;
        Friends.Remove(name);
        Invites.Remove(name);
        // Keeps Blocked free of duplicates; Sent and Platoon are left unchanged.
        if (!Blocked.Contains(name))
            Blocked.Add(name);
        Save();
    }

    public static void Unblock(string name)
    {
        if (Blocked.Remove(name))
            Save();
    }

    public static void InviteToPlatoon(string name)
    {
        name = Clean(name);
        // Once three members are present, further names are ignored.
        if (name == null || Platoon.Contains(name) || Platoon.Count >= PlatoonMax)
            return;
        Platoon.Add(name);
        Save();
    }

    public static void KickFromPlatoon(string name)
    {
        if (Platoon.Remove(name))
            Save();
    }
}
