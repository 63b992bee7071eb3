/*
 * Sets the ambient light and the table material's shine at scene start, and can turn this light
 * toward a point that moves as the leading score nears 121.
 */
using System;
using Renratix.Util;
using UnityEngine;

public class LightController : MonoBehaviour {
    [Range(0f, 1f)]
    public float gameCompletion;
    public Color ambientLight;

    public float horizontalRadius = 10f;
    float verticalRadius = 22f;

    float rotateSpeed = 1.0f;

    [Range(0.01f, 1f)]
    public float TableShininess;
    public Color TableSpecularColor;

    public bool UpdatePropertiesInRealtime;

    public Material tableMaterial;

    int currentMaxScore;

    public void Initialize(int currentHighScore)
    {

    }

    void Start () {
        RenderSettings.ambientLight = ambientLight;
        UpdateTable ();
    }
    
    void Update () {
        if (UpdatePropertiesInRealtime) {
            UpdateTable ();
        }
    }

    Vector3 GetTarget () {
        // The angle and drop follow completion: at 0 the point sits at 220 degrees and 22 below,
        // at 0.5 at 160 degrees and 14.5 below, and at 1 at 100 degrees and 7 below.
        float a = 220 - 120 * gameCompletion;
        Vector3 target = transform.position;
        verticalRadius = 7f + (1 - gameCompletion) * 15;
        target.x = target.x + Mathf.Cos (Mathf.Deg2Rad * (a)) * horizontalRadius;
        target.z = target.z + Mathf.Sin (Mathf.Deg2Rad * (a)) * horizontalRadius;
        target.y -= verticalRadius;
        return target;
    }

    void RotateToTarget (Vector3 target) {
        Vector3 pointDirection = target - transform.position;
        Quaternion newRot = Quaternion.LookRotation (pointDirection);
        // Turns at most rotateSpeed degrees per second, so the light eases toward the target.
        transform.rotation = Quaternion.RotateTowards (transform.rotation, newRot, Time.deltaTime * rotateSpeed);
    }

    void ScoreUpdated(Notification note) {
        Player player = note.UserInfo["player"] as Player;
        if (player.Score > currentMaxScore) {
            currentMaxScore = player.Score;
            // Uses the highest score seen, so completion never goes down; 60 points gives about
            // 0.5.
            gameCompletion = (float)currentMaxScore / (float)121;
        }
    }

    void UpdateTable() {
        // Material properties are left alone while the fallback shader is in use.
        if (!ShaderController.MaterialsUsingFallbackShader) {
            tableMaterial.SetFloat("_Shininess", TableShininess);
            tableMaterial.SetColor("_SpecColor", TableSpecularColor);
        }
    }
}
