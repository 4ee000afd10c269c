// Shared vertex shader of every program: position, normal and UVs come from the fixed-function
// arrays that GLGeometryManager.DrawVBO sets, the tangent from AttributeTangent.
attribute vec3 AttributeTangent;

uniform sampler2D Material_NormalAndHeight;
uniform int HeightEnabled;
uniform float HeightDisplacement;

varying vec3 EyePosition;
varying vec3 EyeNormal;
varying vec3 EyeTangent;

void main()
{
	gl_TexCoord[0] = gl_TextureMatrix[0] * gl_MultiTexCoord0;

	vec4 position = gl_Vertex;
	// The height sits in the alpha of the normal composite; mid grey leaves the surface in place.
	if (HeightEnabled == 1 && HeightDisplacement != 0.0)
	{
		float height = texture2DLod(Material_NormalAndHeight, gl_TexCoord[0].st, 0.0).a;
		position.xyz += gl_Normal * (height - 0.5) * HeightDisplacement * 0.1;
	}

	EyePosition = (gl_ModelViewMatrix * position).xyz;
	EyeNormal = gl_NormalMatrix * gl_Normal;
	EyeTangent = gl_NormalMatrix * AttributeTangent;
	gl_Position = gl_ModelViewProjectionMatrix * position;
}
