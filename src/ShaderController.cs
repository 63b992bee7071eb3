/*
 * Chooses the shader for the listed materials from the device's graphics capability. It uses the
 * fallback shader when the GPU name matches both substrings or when the shader level is below 30,
 * and the specular shader otherwise. The choice is recorded in a static flag. Shadows are then
 * turned off for one device model.
 */
using System;
using UnityEngine;

public class ShaderController : MonoBehaviour {
    public Material[] MaterialsToModify;
    public Shader FallbackShader;
    public Shader SpecularShader;
    
    private string phoneModel;
    private const string GalaxyS4 = "samsung-sgh-i337";

    private void DoInitialization() {
        // Both substrings must appear somewhere in the device name, and IndexOf here is
        // case-sensitive.
        bool noSpecular = SystemInfo.graphicsDeviceName.IndexOf("Adreno") > -1 &&
                          SystemInfo.graphicsDeviceName.IndexOf(" 2") > -1;

        // A graphicsShaderLevel of 30 means shader model 3.0, so anything below that takes the
        // fallback.
        if (noSpecular || SystemInfo.graphicsShaderLevel < 30) {
            ModifyMaterials(FallbackShader);
            MaterialsUsingFallbackShader = true;
        }
        else {
            ModifyMaterials(SpecularShader);
            MaterialsUsingFallbackShader = false;
        }
        
        DeviceSpecificAdjustments();
    }

    private void ModifyMaterials(Shader s) {
        // Sets the shader on the shared Material objects, so every renderer that uses them is
        // affected.
        foreach (Material m in MaterialsToModify)
            m.shader = s;
    }

    private void DeviceSpecificAdjustments() {
        // Lowercased once here, and must be set before CheckForPhone runs. Because CheckForPhone
        // also lowercases its argument, the match is a case-insensitive substring test.
        phoneModel = SystemInfo.deviceModel.ToLower();
        
        if (CheckForPhone(GalaxyS4))
            QualitySettings.shadowDistance = 0;
    }
    
    private bool CheckForPhone(string model) {
        return phoneModel.IndexOf(model.ToLower()) >= 0;
    }

    /// <summary>
    /// Static so other code can read it without a reference; it stays false until DoInitialization
    /// runs.
    /// </summary>
    public static bool MaterialsUsingFallbackShader = false;
}
