// The inside of the skybox cube, coloured from the environment cube map by view direction.
uniform samplerCube EnvironmentMap;
uniform mat4 Camera_InverseViewMat;

varying vec3 EyePosition;

void main()
{
	vec3 direction = (Camera_InverseViewMat * vec4(EyePosition, 0.0)).xyz;
	gl_FragColor = vec4(textureCube(EnvironmentMap, direction).rgb, 1.0);
}
