/*
 * Builds Unity DetailPrototype entries from the terrain's detail parameters and pushes detail and
 * grass settings to global shader properties, either for one season or for a blend of two.
 * createDetailPrototypes must run before setSeasonParamaters, because it stores the
 * DetailParameters that the season call reads for the snow texture and grass color variation. A
 * blend between seasons updates only snow amount, color cutoff and grass tint. The snow texture
 * and color variation keep whatever setSeasonParamaters last set.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class DetailHelper
{
    /// <summary>
    /// Texture grass uses this as both its healthy and its dry color, so the two colors never
    /// differ.
    /// </summary>
    public static readonly Color GrassColor = new Color(0.75f, 0.75f, 0.75f);
    /// <summary>
    /// Property IDs are looked up once here, so each global set afterwards skips the string lookup.
    /// </summary>
    private static readonly int ShaderIdDetailSnowAmount = Shader.PropertyToID("_DetailSnowAmount");
    private static readonly int ShaderIdDetailColorCutoff = Shader.PropertyToID("_DetailColorCutoff");
    private static readonly int ShaderIdDetailSnowTexture = Shader.PropertyToID("_DetailSnowTex");
    private static readonly int ShaderIdGrassColorVariation = Shader.PropertyToID("_GrassColorVariation");
    private static readonly int ShaderIdGrassTint = Shader.PropertyToID("_GrassTint");

    private DetailParameters mDetailParameters;

    public DetailHelper() {}

    public void init() {}

    public DetailPrototype[] createDetailPrototypes(TerrainParameters terrainParameters)
    {
        // Kept for setSeasonParamaters, which reads the snow texture and grass color variation
        // from it.
        mDetailParameters = terrainParameters.Details;
        int detailPrototypeCount = terrainParameters.Details.DetailPrototypes.Length;
        DetailPrototype[] detailPrototypes = new DetailPrototype[detailPrototypeCount];
        // Builds one prototype per parameter entry in the same order, so index i here matches
        // entry i of the parameter array.
        for (int i = 0; i < detailPrototypes.Length; i++) {
            detailPrototypes[i] = createDetailPrototype(terrainParameters.Details.DetailPrototypes[i]);
        }
        return detailPrototypes;
    }

    private DetailPrototype createDetailPrototype(DetailPrototypeParameters detailPrototypeParameters)
    {
        DetailPrototype prototype = new DetailPrototype();

        Object asset = detailPrototypeParameters.Asset;
        if (asset == null) {
            throw new System.Exception("Could not find detail asset: " + prototype.prototypeTexture);
        }
        prototype.maxWidth = detailPrototypeParameters.WidthRange.Max;
        prototype.minWidth = detailPrototypeParameters.WidthRange.Min;
        prototype.maxHeight = detailPrototypeParameters.HeightRange.Max;
        prototype.minHeight = detailPrototypeParameters.HeightRange.Min;
        // A texture asset becomes bendable grass. Any other asset is cast to GameObject and drawn
        // as a vertex-lit mesh, and an Object of some other type makes that cast throw.
        if (asset is Texture2D) {
            prototype.prototypeTexture = (Texture2D)asset;
            prototype.renderMode = DetailRenderMode.Grass;
            prototype.usePrototypeMesh = false;
            prototype.bendFactor = 1.0f;
            prototype.healthyColor = GrassColor;
            prototype.dryColor = GrassColor;
        }
        else {
            prototype.prototype = (GameObject)asset;
            prototype.renderMode = DetailRenderMode.VertexLit;
            prototype.usePrototypeMesh = true;
            prototype.healthyColor = Constants.ColorWhite;
            prototype.dryColor = Constants.ColorWhite;
        }

        // This is checked after the branch, so billboarding overrides the render mode of either
        // kind; a mesh asset still keeps usePrototypeMesh set.
        if (detailPrototypeParameters.Billboard) {
            prototype.renderMode = DetailRenderMode.GrassBillboard;
        }
        prototype.noiseSpread = 0.0f;
        return prototype;
    }

    public void setTransitionParameters(VisualSetup previousSeason, VisualSetup season, float transition)
    {
        // Mathf.Lerp and Color.Lerp clamp transition to 0..1, where 0 gives the previous season
        // and 1 the new one. With snow amounts 0 and 0.8, a transition of 0.25 sets 0.2.
        Shader.SetGlobalFloat(ShaderIdDetailSnowAmount, Mathf.Lerp(previousSeason.DetailSnowAmount, season.DetailSnowAmount, transition));
        Shader.SetGlobalColor(ShaderIdDetailColorCutoff, Color.Lerp(previousSeason.getDetailCutoff(), season.getDetailCutoff(), transition));
        Shader.SetGlobalColor(ShaderIdGrassTint, Color.Lerp(previousSeason.GrassTint, season.GrassTint, transition));
    }

    public void setSeasonParamaters(VisualSetup season)
    {
        Shader.SetGlobalFloat(ShaderIdDetailSnowAmount, season.DetailSnowAmount);
        Shader.SetGlobalColor(ShaderIdDetailColorCutoff, season.getDetailCutoff());
        Shader.SetGlobalColor(ShaderIdGrassTint, season.GrassTint);
        Shader.SetGlobalTexture(ShaderIdDetailSnowTexture, mDetailParameters.DetailSnowTexture);
        Shader.SetGlobalColor(ShaderIdGrassColorVariation, mDetailParameters.GrassColorVariation);
    }
}
}
