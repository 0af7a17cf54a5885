// Stand-in for the game executable: a second player's client on this host, sending and receiving the plug-in's broadcasts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Transporting;
using Plugin = HowToFishRoguelike.RoguelikePlugin;

namespace Host
{
    internal static class Remote
    {
        private static NetworkConnection connection;
        private static Player player;
        private static int printed;

        // The plug-in's broadcast types, by short name: ReelboundPlayerStatsSync is "PlayerStats".
        private static readonly Dictionary<string, Type> Types = typeof(Plugin).GetNestedTypes()
            .Where(t => t.IsValueType && typeof(IBroadcast).IsAssignableFrom(t))
            .ToDictionary(ShortName, StringComparer.OrdinalIgnoreCase);

        private static string ShortName(Type t) => t.Name.Replace("Reelbound", "").Replace("Sync", "");

        public static void Connect(string steamName)
        {
            player = World.ConnectRemotePlayer(steamName, out connection);
            printed = 0;
            Console.WriteLine("  remote client " + connection.ClientId + ": player " + steamName + ", object id " + player.ObjectId);
        }

        // Sends one broadcast of the named type; its id fields name the remote player unless given.
        public static void Send(string typeName, IEnumerable<string> assignments)
        {
            if (connection == null) throw new InvalidOperationException("no remote client (use 'remote connect')");
            if (!Types.TryGetValue(typeName, out Type type))
                throw new ArgumentException("no broadcast " + typeName + " (" + string.Join(", ", Types.Keys) + ")");
            object message = Activator.CreateInstance(type);
            foreach (FieldInfo f in type.GetFields())
                if (f.FieldType == typeof(int) && (f.Name == "PlayerObjectId" || f.Name == "SenderObjectId")) f.SetValue(message, player.ObjectId);
            foreach (string assignment in assignments)
            {
                int eq = assignment.IndexOf('=');
                FieldInfo f = eq > 0 ? type.GetField(assignment.Substring(0, eq)) : null;
                if (f == null) throw new ArgumentException("no field " + assignment + " in " + type.Name);
                f.SetValue(message, Convert.ChangeType(assignment.Substring(eq + 1), f.FieldType, CultureInfo.InvariantCulture));
            }
            typeof(NetworkConnection).GetMethod(nameof(NetworkConnection.SendToServer)).MakeGenericMethod(type)
                .Invoke(connection, new[] { message, Channel.Reliable });
            Console.WriteLine("  sent " + Describe(message));
        }

        // Prints the broadcasts the remote client received since the last time.
        public static void Received()
        {
            if (connection == null) throw new InvalidOperationException("no remote client (use 'remote connect')");
            List<object> all = connection.ReceivedBroadcasts;
            for (; printed < all.Count; printed++) Console.WriteLine("  received " + Describe(all[printed]));
        }

        private static string Describe(object message) => ShortName(message.GetType()) + " " +
            string.Join(" ", message.GetType().GetFields().Select(f => f.Name + "=" + Convert.ToString(f.GetValue(message), CultureInfo.InvariantCulture)));
    }
}
