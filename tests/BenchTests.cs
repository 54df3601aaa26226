/*
 * End-to-end checks of a bench piece cloned from the artisan table: its registration in the hammer
 * table, its station use, its per-region texture tint, its mist tint and its added remote model,
 * and that the game's own artisan table stays unchanged. Each test builds a Host inside a using
 * block, sometimes with config text in [Section] key = value form. With start: false the test
 * first edits the game's prefabs and then calls RaiseVanillaPrefabsAvailable, so the bench is
 * cloned from the edited art. The helpers rebuild expected pixels from a tint colour and a gain,
 * for comparison with the cloned textures.
 */
using System.Linq;
using ObteZo.UniversalRebench;
using UnityEngine;
using Xunit;

public class BenchTests
{
    /// <summary>
    /// Searches every renderer, including inactive children, for "_MainTex" Texture2Ds and takes
    /// the first whose name ends with the suffix, so the same call finds both the original and the
    /// bench's renamed copy; First throws, failing the test, when none matches.
    /// </summary>
    private static Texture2D Texture(GameObject prefab, string name)
    {
        return prefab.GetComponentsInChildren<Renderer>(true).SelectMany(r => r.sharedMaterials)
            .Select(m => m.GetTexture("_MainTex") as Texture2D).First(t => t != null && t.name.EndsWith(name));
    }

    /// <summary>
    /// Scales a 0..1 channel by the gain, rounds, and clamps to a byte. For example, tint 1 with
    /// gain 0.4 gives 102, and tint 1 with gain 1.2 gives 306, clamped to 255.
    /// </summary>
    private static byte Channel(float tint, float gain) { return (byte)Mathf.Clamp(Mathf.RoundToInt(tint * gain * 255f), 0, 255); }

    private static Color32 Tinted(Color tint, float gain) { return new Color32(Channel(tint.r, gain), Channel(tint.g, gain), Channel(tint.b, gain), 255); }

    /// <summary>
    /// Drops the alpha so that colour checks ignore it; alpha is asserted on its own where it
    /// matters.
    /// </summary>
    private static Color32 Rgb(Color32 p) { return new Color32(p.r, p.g, p.b, 255); }

    /// <summary>
    /// Weighted brightness in 0..1; the weights sum to 1, so a grey of 128 gives 128/255, about
    /// 0.502.
    /// </summary>
    private static float Luminance(Color32 p) { return (p.r * 0.299f + p.g * 0.587f + p.b * 0.114f) / 255f; }

    [Fact]
    public void RegistersTheRebenchInTheHammerTableAndPlacesAWorkingBench()
    {
        using (Host host = new Host())
        {
            // Single fails the test if the hammer table holds the bench piece zero times or more
            // than once.
            GameObject prefab = ZNetScene.instance.GetPrefab("_HammerPieceTable").GetComponent<PieceTable>().m_pieces.Single(p => p.name == "piece_syvalin");
            Piece piece = prefab.GetComponent<Piece>();
            Assert.Equal("Universal Rebench", piece.m_name);
            Assert.Equal("One bench, many stations. Requires nearby real crafting stations.", piece.m_description);
            Assert.Equal("Crafting", piece.m_category);
            Assert.Equal("$piece_workbench", piece.m_craftingStation.m_name);
            // Each requirement is flattened to item:amount:recover so the list and its order
            // compare as strings.
            Assert.Equal(new[] { "FineWood:6:True", "GreydwarfEye:6:True", "SurtlingCore:6:True" },
                piece.m_resources.Select(r => r.m_resItem + ":" + r.m_amount + ":" + r.m_recover));
            CraftingStation station = prefab.GetComponent<CraftingStation>();
            Assert.Equal("Universal Rebench", station.m_name);
            Assert.Equal(0f, station.m_rangeBuild);
            Assert.False(station.m_canRepair);
            Assert.Contains("Registered piece_syvalin as a separate Hammer crafting piece.", host.Log);

            Assert.Equal("piece_syvalin(Clone)", host.Bench.gameObject.name);
            // With a real forge placed 6 units away, using the bench must succeed and leave the
            // forge as the current station.
            Host.Place("forge", 6f);
            Assert.True(host.Use());
            Assert.Equal("$piece_forge", Host.Current.m_name);
        }
    }

    [Fact]
    public void TintsTheAtlasRegionsAndTheTearByTheGainRules()
    {
        using (Host host = new Host("[Appearance]\nBenchHex = #808080\nPeltHex = #00FF00\nMetalHex = #FF0000\nGemLiquidHex = #0000FF\n", start: false))
        {
            GameObject artisan = ZNetScene.instance.GetPrefab("piece_artisanstation");
            Texture2D atlas = Texture(artisan, "Artisan_Table_d");
            Color32[] pixels = atlas.GetPixels32();
            // Pixel i gets red i % 256 and green i / 256 (as a byte), so index row * 256 + column
            // carries its own column and row; the region indices below rely on this. Alpha 200
            // tests that alpha survives.
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32((byte)(i % 256), (byte)(i / 256), 40, 200);
            atlas.SetPixels32(pixels);
            Texture2D tear = Texture(artisan, "TearChanal_d");
            Color32[] tearPixels = tear.GetPixels32();
            // A black and a white pixel test both ends of the tear's tint.
            tearPixels[0] = new Color32(0, 0, 0, 255);
            tearPixels[1] = new Color32(255, 255, 255, 255);
            tear.SetPixels32(tearPixels);
            Jotunn.Managers.PrefabManager.RaiseVanillaPrefabsAvailable();

            GameObject bench = ZNetScene.instance.GetPrefab("piece_syvalin");
            Color32[] tinted = Texture(bench, "Artisan_Table_d").GetPixels32();
            Assert.Equal("SolvoRia_Colored_Artisan_Table_d", Texture(bench, "Artisan_Table_d").name);
            Color grey = new Color(128 / 255f, 128 / 255f, 128 / 255f);
            // Indices are row * 256 + column. The pelt pixel (red 200, green 50, blue 40) has
            // luminance 93.71 / 255 ≈ 0.367, giving a gain of 0.38 + 1.12 × 0.367 ≈ 0.792 and an
            // expected green of round(0.792 × 255) = 202. Metal and edge use 0.55 + 0.95L, and the
            // body uses the grey at 0.45 + L.
            int pelt = 50 * 256 + 200, metal = 150 * 256 + 200, body = 50 * 256 + 100, edge = 100 * 256 + 156;
            Assert.Equal(Tinted(new Color(0f, 1f, 0f), 0.38f + 1.12f * Luminance(pixels[pelt])), Rgb(tinted[pelt]));
            Assert.Equal(Tinted(new Color(1f, 0f, 0f), 0.55f + 0.95f * Luminance(pixels[metal])), Rgb(tinted[metal]));
            Assert.Equal(Tinted(new Color(1f, 0f, 0f), 0.55f + 0.95f * Luminance(pixels[edge])), Rgb(tinted[edge]));
            Assert.Equal(Tinted(grey, 0.45f + Luminance(pixels[body])), Rgb(tinted[body]));
            Assert.Equal(200, tinted[body].a);

            Color32[] tintedTear = Texture(bench, "TearChanal_d").GetPixels32();
            // Black still comes out with 135 of blue, so dark tear pixels are lifted rather than
            // left black; white saturates at 255.
            Assert.Equal(new Color32(0, 0, 135, 255), tintedTear[0]);
            Assert.Equal(new Color32(0, 0, 255, 255), tintedTear[1]);
        }
    }

    [Fact]
    public void BadHexFallsBackToTheDefaultColour()
    {
        using (Host host = new Host("[Appearance]\nPeltHex = blue-ish\n"))
        {
            Color32 pixel = Texture(ZNetScene.instance.GetPrefab("piece_syvalin"), "Artisan_Table_d").GetPixels32()[50 * 256 + 200];
            // The unedited atlas is uniform grey 128, so the gain is 0.38 + 1.12 × 0.502 ≈ 0.942.
            // The default pelt colour then gives about (0, 140, 205).
            Assert.Equal(Tinted(new Color(0f, 0.584f, 0.855f), 0.38f + 1.12f * (128 / 255f)), Rgb(pixel));
        }
    }

    [Fact]
    public void LeavesTheGamesArtisanTableAsItWas()
    {
        using (Host host = new Host())
        {
            GameObject artisan = ZNetScene.instance.GetPrefab("piece_artisanstation");
            Material[] materials = artisan.GetComponentsInChildren<Renderer>(true).SelectMany(r => r.sharedMaterials).ToArray();
            Assert.Equal(new[] { "ArtisanTable", "TearChanal", "smoke_soft" }, materials.Select(m => m.name));
            // Every pixel still having red 128 shows the tint went only into the bench's copies.
            Assert.All(materials.Select(m => m.GetTexture("_MainTex")).Where(t => t != null), t => Assert.All(((Texture2D)t).GetPixels32(), p => Assert.Equal(128, p.r)));
            // Keeps the original white tint at alpha 0.5; the bench's mist material keeps that
            // alpha but takes the red tint.
            Assert.Equal(new Color(1f, 1f, 1f, 0.5f), materials[2].GetColor("_TintColor"));
            Assert.Null(artisan.transform.Find("Universal_Remote_EasterEgg"));
            Assert.Equal("$piece_artisanstation", artisan.GetComponent<CraftingStation>().m_name);
        }
    }

    [Fact]
    public void TintsOnlyTheTearMistAndOnlyWhenOn()
    {
        using (Host host = new Host(start: false))
        {
            // A second particle system is added to the artisan table before the clone, to show
            // that only the system under Tear is tinted.
            GameObject other = new GameObject("smoke_expl");
            other.transform.SetParent(ZNetScene.instance.GetPrefab("piece_artisanstation").transform, false);
            other.AddComponent<ParticleSystem>();
            Jotunn.Managers.PrefabManager.RaiseVanillaPrefabsAvailable();
            ParticleSystem[] systems = ZNetScene.instance.GetPrefab("piece_syvalin").GetComponentsInChildren<ParticleSystem>(true);
            ParticleSystem mist = systems.Single(s => s.transform.parent.name == "Tear");
            // The RGB values are replaced, and the alphas 0.6 and 0.5 are the originals kept from
            // the artisan table.
            Assert.Equal(new Color(233 / 255f, 25 / 255f, 25 / 255f, 0.6f), mist.main.startColor.color);
            Assert.Equal(new Color(233 / 255f, 25 / 255f, 25 / 255f, 0.5f), mist.GetComponent<ParticleSystemRenderer>().sharedMaterial.GetColor("_TintColor"));
            Assert.Equal(Color.white, systems.Single(s => s.transform.parent.name == "piece_syvalin").main.startColor.color);
        }
        using (Host host = new Host("[Appearance]\nTintCrystalMist = false\n"))
        {
            // Single works here because no extra system was added, so the mist is the only
            // particle system.
            ParticleSystem mist = ZNetScene.instance.GetPrefab("piece_syvalin").GetComponentsInChildren<ParticleSystem>(true).Single();
            // With TintCrystalMist off, the start colour stays the original white at 0.6.
            Assert.Equal(new Color(1f, 1f, 1f, 0.6f), mist.main.startColor.color);
        }
    }

    [Fact]
    public void BuildsTheSixMaterialRemoteWithItsScaleClamped()
    {
        using (Host host = new Host("[Remote Position]\nScale = 3\n"))
        {
            Transform remote = ZNetScene.instance.GetPrefab("piece_syvalin").transform.Find("Universal_Remote_EasterEgg");
            // A configured scale of 3 is clamped down to 1.5, and 0.1 is clamped up to 0.5 below.
            Assert.Equal(1.5f, remote.localScale.x);
            Mesh mesh = remote.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(6, mesh.subMeshCount);
            // Expects exactly 18 × 24 = 432 vertices.
            Assert.Equal(18 * 24, mesh.vertices.Length);
            // The names are compared after the RebenchRemote_ prefix is stripped, in renderer
            // order, which Unity maps to submesh index.
            Assert.Equal(new[] { "Shell", "Face", "Buttons", "Red", "Blue", "Yellow" },
                remote.GetComponent<MeshRenderer>().sharedMaterials.Select(m => m.name.Substring("RebenchRemote_".Length)));
        }
        using (Host host = new Host("[Remote Position]\nScale = 0.1\n"))
            Assert.Equal(0.5f, ZNetScene.instance.GetPrefab("piece_syvalin").transform.Find("Universal_Remote_EasterEgg").localScale.x);
        using (Host host = new Host("[Appearance]\nShowRemote = false\n"))
            Assert.Null(ZNetScene.instance.GetPrefab("piece_syvalin").transform.Find("Universal_Remote_EasterEgg"));
    }

    [Fact]
    public void RegistersNothingWithoutTheArtisanTable()
    {
        using (Host host = new Host(start: false))
        {
            // Removing the artisan table before the clone runs leaves nothing to copy; the bench
            // must then be absent from both the scene and the hammer table, with an error logged.
            ZNetScene.instance.m_prefabs.Remove(ZNetScene.instance.GetPrefab("piece_artisanstation"));
            Jotunn.Managers.PrefabManager.RaiseVanillaPrefabsAvailable();
            Assert.Contains("[Error  :SyvaLin] Could not clone the Artisan Table. No custom bench registered.", host.Log);
            Assert.Null(ZNetScene.instance.GetPrefab("piece_syvalin"));
            Assert.DoesNotContain(ZNetScene.instance.GetPrefab("_HammerPieceTable").GetComponent<PieceTable>().m_pieces, p => p.name == "piece_syvalin");
        }
    }
}
