using UnityEngine;

/// <summary>
/// Crops a camera to a normalized rect while keeping the image unstretched, like a scissor test.
/// </summary>
public class Scissor : MonoBehaviour
{

    public Rect scissorRect = new Rect(0, 0, 1, 1);


	static public void SetScissorRect (Camera cam, Rect r)
	{
        // Clamp the rect into the 0 to 1 viewport; a negative origin shrinks the size by the same
        // amount.
        if (r.x < 0)
        {
            r.width += r.x;
            r.x = 0;
        }

        if (r.y < 0)
        {
            r.height += r.y;
            r.y = 0;
        }

        // A zero width or height after clamping leads to division by zero in the matrices below.
        r.width = Mathf.Min(1 - r.x, r.width);
        r.height = Mathf.Min(1 - r.y, r.height);

        // First, unapply any normal viewport clipping
        cam.rect = new Rect(0,0,1,1);
        // Now cam.projectionMatrix is uncropped
        cam.ResetProjectionMatrix();
        // Get that uncropped projection matrix
        Matrix4x4 P = cam.projectionMatrix;
        // Now compute cropped matrix, with optional extra scale

        // Now apply your desired viewport clipping
        cam.rect = r;
        // The only values you need to copy from P are m00,m11,m20,m21.
        // But it's probably more efficient just copying the whole matrix, since
        // if something changes, it will likely affect all of these values.

        Matrix4x4 scaleRect = Matrix4x4.TRS(new Vector3((1 / r.width) - 1, (1 / r.height) - 1, 0), Quaternion.identity, new Vector3(1 / r.width, 1 / r.height, 1));

        // With r = (0.5, 0, 0.5, 1), the scale is 2 in x and the net x shift is 1 - 2 = -1.
        Matrix4x4 offset = Matrix4x4.TRS(new Vector3(-r.x * 2 / r.width, -r.y * 2 / r.height, 0), Quaternion.identity, Vector3.one);

        cam.projectionMatrix = offset * scaleRect * P;
	}

    void Update()
    {
        SetScissorRect(this.GetComponent<Camera>(), scissorRect);
    }

    /// <summary>
    /// Reapplied just before rendering so other changes to the camera this frame are overridden.
    /// </summary>
    void OnPreRender()
    {
        SetScissorRect(this.GetComponent<Camera>(), scissorRect);
    }
}
