// The lit 3D preview: the four packed composites, two point lights in eye space, an ambient
// term and environment reflections. A disabled map drops out of the lighting.
uniform sampler2D Material_Diffuse;
uniform sampler2D Material_NormalAndHeight;
uniform sampler2D Material_SpecularAndGloss;
uniform sampler2D Material_SelfIllumReflectAmbOcc;
uniform samplerCube EnvironmentMap;

uniform int DiffuseEnabled;
uniform int NormalEnabled;
uniform int SpecularEnabled;
uniform int GlossEnabled;
uniform int SelfIllumEnabled;
uniform int ReflectEnabled;
uniform int AmbOccEnabled;
uniform int DrawMode;

uniform float SpecularIntensity;
uniform float GlossIntensity;

uniform vec3 Camera_Position;
uniform mat4 Camera_InverseViewMat;
uniform vec3 LightA_Position;
uniform vec3 LightB_Position;
uniform vec3 LightA_Color;
uniform vec3 LightB_Color;
uniform vec3 Light_AmbientColor;

varying vec3 EyePosition;
varying vec3 EyeNormal;
varying vec3 EyeTangent;

vec3 shade(vec3 lightPosition, vec3 lightColor, vec3 normal, vec3 view, vec3 albedo, vec3 specular, float exponent)
{
	vec3 toLight = normalize(lightPosition - EyePosition);
	float diffuse = max(dot(normal, toLight), 0.0);
	float highlight = diffuse > 0.0 ? pow(max(dot(normal, normalize(toLight + view)), 0.0), exponent) : 0.0;
	return lightColor * (albedo * diffuse + specular * highlight);
}

void main()
{
	vec2 uv = gl_TexCoord[0].st;
	vec4 diffuseTexel = texture2D(Material_Diffuse, uv);
	vec4 specGloss = texture2D(Material_SpecularAndGloss, uv);
	vec4 illumReflectOcc = texture2D(Material_SelfIllumReflectAmbOcc, uv);

	vec3 albedo = DiffuseEnabled == 1 ? diffuseTexel.rgb : vec3(0.5);
	float alpha = DiffuseEnabled == 1 ? diffuseTexel.a : 1.0;

	vec3 normal = normalize(EyeNormal);
	// DrawMode 1 is the back-face pass of two-sided drawing.
	if (DrawMode == 1) normal = -normal;
	if (NormalEnabled == 1)
	{
		vec3 tangent = EyeTangent - normal * dot(normal, EyeTangent);
		if (dot(tangent, tangent) > 1e-8)
		{
			tangent = normalize(tangent);
			vec3 tangentNormal = texture2D(Material_NormalAndHeight, uv).rgb * 2.0 - 1.0;
			normal = normalize(tangent * tangentNormal.x + cross(normal, tangent) * tangentNormal.y + normal * tangentNormal.z);
		}
	}

	vec3 view = normalize(Camera_Position - EyePosition);
	vec3 specular = SpecularEnabled == 1 ? specGloss.rgb * SpecularIntensity : vec3(0.0);
	float gloss = (GlossEnabled == 1 ? specGloss.a : 0.5) * GlossIntensity;
	float exponent = exp2(1.0 + 10.0 * gloss);

	float occlusion = AmbOccEnabled == 1 ? illumReflectOcc.b : 1.0;
	vec3 color = Light_AmbientColor * albedo * occlusion;
	color += shade(LightA_Position, LightA_Color, normal, view, albedo, specular, exponent);
	color += shade(LightB_Position, LightB_Color, normal, view, albedo, specular, exponent);

	if (ReflectEnabled == 1)
	{
		vec3 reflected = (Camera_InverseViewMat * vec4(reflect(-view, normal), 0.0)).xyz;
		color = mix(color, textureCube(EnvironmentMap, reflected).rgb, illumReflectOcc.g);
	}
	if (SelfIllumEnabled == 1) color += albedo * illumReflectOcc.r;

	gl_FragColor = vec4(color, alpha);
}
