// Stand-in for Jotunn, the modding library: its vanilla-prefabs event, piece configs, custom
// pieces cloned from the game's prefabs, and the piece manager that puts them in a piece table.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    // The plugin names this namespace and uses nothing from it.
    internal static class Namespace { }
}

namespace Jotunn.Configs
{
    public class PieceConfig
    {
        internal readonly List<Piece.Requirement> requirements = new List<Piece.Requirement>();

        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public string CraftingStation { get; set; }

        public void AddRequirement(string item, int amount, bool recover)
        {
            requirements.Add(new Piece.Requirement { m_resItem = item, m_amount = amount, m_recover = recover });
        }
    }
}

namespace Jotunn.Entities
{
    /// <summary>A clone of the game's prefab baseName, named name, with the config applied to its Piece.</summary>
    public class CustomPiece
    {
        public CustomPiece(string name, string baseName, PieceConfig config)
        {
            GameObject source = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(baseName) : null;
            if (source == null) return;
            Config = config;
            PiecePrefab = Managers.PrefabManager.Instance.CreateClonedPrefab(name, source);
            Piece = PiecePrefab.GetComponent<Piece>();
            Piece.m_name = config.Name;
            Piece.m_description = config.Description;
            Piece.m_category = config.Category;
            GameObject station = ZNetScene.instance.GetPrefab(config.CraftingStation ?? "");
            Piece.m_craftingStation = station != null ? station.GetComponent<CraftingStation>() : null;
            Piece.m_resources = config.requirements.ToArray();
        }

        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        internal PieceConfig Config { get; }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        private GameObject holder;

        public static PrefabManager Instance { get; } = new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;

        /// <summary>Raised once the game's prefabs exist.</summary>
        public static void RaiseVanillaPrefabsAvailable()
        {
            if (OnVanillaPrefabsAvailable != null) OnVanillaPrefabsAvailable();
        }

        /// <summary>The clone sits under an inactive holder, so it stays out of the scene.</summary>
        public GameObject CreateClonedPrefab(string name, GameObject source)
        {
            if (holder == null)
            {
                holder = new GameObject("JotunnPrefabs");
                holder.SetActive(false);
            }
            GameObject clone = UnityEngine.Object.Instantiate(source, holder.transform);
            clone.name = name;
            return clone;
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        /// <summary>Adds the piece to its table (the "Hammer" table is the game's "_HammerPieceTable").</summary>
        public void AddPiece(CustomPiece piece)
        {
            GameObject tablePrefab = ZNetScene.instance.GetPrefab("_" + piece.Config.PieceTable + "PieceTable");
            tablePrefab.GetComponent<PieceTable>().m_pieces.Add(piece.PiecePrefab);
            ZNetScene.instance.m_prefabs.Add(piece.PiecePrefab);
        }
    }
}
