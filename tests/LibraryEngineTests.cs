using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Tests in "engine" share static engine state, so xUnit runs them one at a time and never beside
/// another collection.
/// </summary>
[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection { }

// The 001 library's singletons and components on the stand-in loop; data under tests/data/Resources/library.
[Collection("engine")]
public class LibraryEngineTests
{
	enum Kind { NONE, FAST, SLOW }

	public LibraryEngineTests()
	{
		// Clears the loop's state so that no frame, object or time carries over between tests.
		EngineLoop.Reset();
	}

	static void Frames(int count, float dt)
	{
		for (int i = 0; i < count; i++)
			EngineLoop.Frame(dt);
	}

	[Fact]
	public void ARDBAccess2ReadsValuesByClassAndColumnName()
	{
		var db = new GameObject("db").AddComponent<ARDBAccess2>();
		db.LoadDB("library/db");

		Assert.Equal(7, db.Version);
		Assert.True(db.IsExist(10001));
		Assert.False(db.IsExist(10003));
		Assert.Equal("Knight", db.GetDBString(10001, "name"));
		Assert.Equal(120, db.GetDBInteger(10001, "hp"));
		Assert.Equal(1.5f, db.GetDBNumber(10001, "speed"));
		Assert.Equal(new[] { 11, 12, 13 }, db.GetDBMultiInteger(10001, "skills"));
		Assert.Equal(new[] { "11", "12", "13" }, db.GetDBMultiString(10001, "skills"));
		Assert.Equal(Kind.FAST, db.GetDBEnum<Kind>(10001, "kind"));

		// a row without the field, and a field the header does not name
		Assert.Null(db.GetDBValue(10002, "kind"));
		Assert.Equal(Kind.NONE, db.GetDBEnum<Kind>(10002, "kind"));
		Assert.Equal(0f, db.GetDBNumber(10002, "speed"));
		Assert.Null(db.GetDBMultiInteger(10002, "skills"));
		Assert.Null(db.GetDBValue(10001, "mana"));
	}

	[Fact]
	public void ARResourceLoadHonoursTheTypeAndTheImageCarrier()
	{
		// One path holds two assets, and the requested type picks between them.
		Assert.IsType<Texture2D>(ARResource.Load("library/res/same", typeof(Texture)));
		Assert.IsType<TextAsset>(ARResource.Load("library/res/same", typeof(TextAsset)));
		Assert.Null(ARResource.Load("library/res/missing", typeof(TextAsset)));

		var carrier = new GameObject("carrier").AddComponent<ARImageCarrier>();
		var preloaded = new Texture2D(2, 2, TextureFormat.RGBA32, false);
		// A carrier's image overrides only the Texture lookup; the TextAsset still comes from
		// resources.
		carrier.Add("library/res/same", preloaded);
		Assert.Same(preloaded, ARResource.Load("library/res/same", typeof(Texture)));
		Assert.IsType<TextAsset>(ARResource.Load("library/res/same", typeof(TextAsset)));
	}

	[Fact]
	public void ARGUIUtilLoadGUIPSDPlacesLayersAndTheirMotions()
	{
		var gui = new Dictionary<string, ARGUITexture>();
		ARGUIUtil.LoadGUIPSD(gui, "library/gui/", "panel", 1164f, 640f);

		// the json is laid out for 582 x 320: everything doubles
		ARGUITexture button = gui["button"];
		Assert.Equal(new Vector2(20f, 40f), button.pos);
		Assert.Equal((100f, 50f), (button.width, button.height));
		Assert.Equal(0.8f, button.opacity, 3);
		Assert.Equal((8, 4), (button.image.width, button.image.height));
		Assert.Equal("hud/title", gui["title"].pathname);
		Assert.Null(gui["title"].image);

		// position eases from x 20 to 120 over a second with curve 2; opacity holds its only key
		float rotation, opacity;
		Rect r = button.SampleMotionInfo(0.5f, out rotation, out opacity);
		// At t = 0.5 curve 2 gives 20 + 100 × √0.5 ≈ 90.71.
		Assert.Equal(20f + 100f * (float)Math.Sqrt(0.5), r.x, 2);
		Assert.Equal((40f, 100f, 0f), (r.y, r.width, opacity));
		r = button.SampleMotionInfo(1.5f, out rotation, out opacity);
		// Past the last key the position holds at 120.
		Assert.Equal(120f, r.x, 3);
		Assert.Equal(2f, button.motionDuration);
	}

	[Fact]
	public void ARGUIUtilLoadGUIImagesReadsShortRowsAndRegions()
	{
		var gui = new Dictionary<string, ARGUITexture>();
		ARGUIUtil.LoadGUIImages(gui, "library/gui/rows");

		Assert.Equal(new[] { "plain", "wide", "odd", "part" }, gui.Keys);
		Assert.Equal((8f, 4f), (gui["plain"].width, gui["plain"].height));
		Assert.Equal((30f, 4f), (gui["wide"].width, gui["wide"].height));
		Assert.Equal((30f, 20f), (gui["odd"].width, gui["odd"].height));
		// a zero size takes the region's size in pixels
		Assert.Equal((4f, 2f), (gui["part"].width, gui["part"].height));
		// The region is in texture coordinates, a quarter in from each side.
		Assert.Equal(Rect.MinMaxRect(0.25f, 0.25f, 0.75f, 0.75f), gui["part"].region);
	}

	[Fact]
	public void AREffectPlacesPoolsAndReleasesPrefabEffects()
	{
		// A missing prefab gives null rather than throwing.
		Assert.Null(AREffect.CreateInstance("library/effects/missing", Vector3.zero, 0f));

		// the x offset grows 0 -> 2 over the effect's life; turned 90 degrees it runs along -z
		var offsetX = new AnimationCurve(new Keyframe(0f, 0f, 2f, 2f), new Keyframe(1f, 2f, 2f, 2f));
		// The mixed-case path here and the lower-case one below reach the same pooled effect.
		AREffect.AREffectInstance inst = AREffect.CreateInstance("Library/Effects/Spark", new Vector3(1f, 0f, 1f), 90f, 0f, false, offsetX, null);
		GameObject fx = inst._object;
		Assert.True(fx.activeSelf);
		Assert.Equal(0.4f, inst._timeDuration, 3);
		Assert.True(fx.GetComponent<Animation>().isPlaying);

		EngineLoop.Frame(0.2f);
		// At 0.2 s of a 0.4 s life the offset is 1; turned 90 degrees it moves (1, 0, 1) to (1, 0,
		// 0).
		LibraryAlgorithmTests.Near(new Vector3(1f, 0f, 0f), fx.transform.position);

		EngineLoop.Frame(0.3f);
		// After 0.5 s the 0.4 s life is over, and the effect is deactivated back into the pool.
		Assert.False(fx.activeSelf);

		AREffect.AREffectInstance again = AREffect.CreateInstance("library/effects/spark", Vector3.zero, 0f, 1f);
		Assert.Same(fx, again._object);
		Assert.True(fx.activeSelf);
		Assert.Equal(1f, again._timeDuration);

		// a scene change takes the pooled effect away with the manager; the next one is made afresh
		EngineLoop.Frame(1.1f);
		SceneManager.RegisterScene(1, () => { });
		SceneManager.LoadScene(1);
		EngineLoop.Frame(0.1f);
		Assert.True(AREffect.CreateInstance("library/effects/spark", Vector3.zero, 0f)._object != null);
		// Empties the static pool so that no effect leaks into other tests.
		AREffect.ClearInstances();
	}

	[Fact]
	public void ARSoundPlaysAndCachesClipsByLowerCaseName()
	{
		var source = new GameObject("listener").AddComponent<AudioSource>();
		ARSound.Play(source, "Library/Beep", 0.5f);
		Assert.True(source.isPlaying);

		AudioClip clip = ARSound.Get("library/beep");
		Assert.Equal(2f, clip.length, 3);
		Assert.Same(clip, ARSound.Get("library/beep"));
		Assert.Null(ARSound.Get("library/missing"));

		var quiet = new GameObject("quiet").AddComponent<AudioSource>();
		ARSound.Play(quiet, "library/missing");
		Assert.False(quiet.isPlaying);

		ARSound.Clear();
		// After Clear the cache is empty, so the clip is loaded again as a new object.
		Assert.NotSame(clip, ARSound.Get("library/beep"));
	}

	[Fact]
	public void ARMaterialSwapFlashesASilhouetteAndReverts()
	{
		var body = new GameObject("body");
		var skin = new GameObject("skin");
		skin.transform.parent = body.transform;
		var renderer = skin.AddComponent<SkinnedMeshRenderer>();
		var original = new Material(Shader.Find("Custom01/Decal Character"));
		renderer.sharedMaterial = original;
		var swap = body.AddComponent<ARMaterialSwap>();

		swap.SwapMaterial(1f, Color.red, ARMaterialSwap.TYPE.ALPHAFLOW, 0.8f);
		Material silhouette = renderer.sharedMaterial;
		Assert.NotSame(original, silhouette);
		Assert.Equal("Custom01/Image/Silhouette2D", silhouette.shader.name);
		Assert.True(new Color(1f, 0f, 0f, 0.8f) == silhouette.color);
		EngineLoop.Frame(0.5f);
		// ALPHAFLOW fades alpha linearly: 0.8 × (1 − 0.5 / 1) = 0.4.
		Assert.Equal(0.4f, silhouette.color.a, 3);
		EngineLoop.Frame(0.6f);
		// At 1.1 s the 1 s swap is over and the shared material is put back.
		Assert.Same(original, renderer.sharedMaterial);

		swap.SwapMaterial(1f, Color.white, ARMaterialSwap.TYPE.BLINK, 1f);
		EngineLoop.Frame(0.15f);
		Assert.Same(silhouette, renderer.sharedMaterial);
		EngineLoop.Frame(0.1f);
		Assert.Same(original, renderer.sharedMaterial);
		swap.RevertSwapMaterial();
		EngineLoop.Frame(0.1f);
		// Reverting while nothing is swapped leaves the original in place.
		Assert.Same(original, renderer.sharedMaterial);
	}

	static AnimationClip Clip(string name)
	{
		var clip = new AnimationClip();
		clip.name = name;
		clip.wrapMode = WrapMode.Loop;
		return clip;
	}

	[Fact]
	public void ARAnimationResumeHelperResumesAnInterruptedAttack()
	{
		var hero = new GameObject("hero");
		var anim = hero.AddComponent<Animation>();
		anim.AddClip(Clip("attack02"), "attack02");
		anim.AddClip(Clip("idle"), "idle");
		var helper = new ARAnimationResumeHelper();

		anim.Play("idle");
		helper.Pause(anim, 0.7f);
		// Pausing during idle records nothing, so Resume gives 0.
		Assert.Equal(0f, helper.Resume(anim));

		anim.Play("attack02");
		anim["attack02"].speed = 1.5f;
		anim["attack02"].time = 0.3f;
		hero.transform.rotation = Quaternion.Euler(0f, 40f, 0f);
		// Pausing during attack02 records its speed, time and the rotation, all restored below.
		helper.Pause(anim, 0.7f);

		anim.Play("idle");
		hero.transform.rotation = Quaternion.identity;
		Assert.Equal(0.7f, helper.Resume(anim));
		Assert.True(anim.IsPlaying("attack02"));
		Assert.Equal((1.5f, 0.3f), (anim["attack02"].speed, anim["attack02"].time));
		Assert.Equal(40f, hero.transform.eulerAngles.y, 3);

		helper.Pause(anim, 0.5f);
		helper.Cancel();
		// Cancel drops the recorded pause.
		Assert.Equal(0f, helper.Resume(anim));
	}

	[Fact]
	public void ARFadeScreenGrabsTheCameraAndFadesOut()
	{
		var cam = new GameObject("eye").AddComponent<Camera>();
		ARFadeScreen.Grab(cam.gameObject);
		ARFadeScreen fade = ARFadeScreen.GetManager();
		// The fade renders into its own 1164 × 640 texture and leaves the camera's target unset.
		Assert.Equal((1164, 640), (fade.m_RenderTexture.width, fade.m_RenderTexture.height));
		Assert.Null(cam.targetTexture);

		ARFadeScreen.SetFadeTime(Time.time, 1f);
		Frames(5, 0.1f);
		// 0.5 s into a 1 s fade the overlay is still shown; by 1.1 s it is hidden.
		Assert.True(fade.gameObject.activeSelf);
		Frames(6, 0.1f);
		Assert.False(fade.gameObject.activeSelf);
	}

	[Fact]
	public void ARUtilMapsScreenPointsToTheDesignLayout()
	{
		ARUtil.GetManager();
		// 1164 x 640 is wide: scale 1, margin (1164 - 360) / 9 = 89
		Assert.Equal((1f, 1f, 89f), (ARUtil.sh, ARUtil.sw, ARUtil.marginw));
		// The margin is taken off x: 189 − 89 = 100.
		Assert.Equal(new Vector2(100f, 50f), ARUtil.GetNormalizedScreenPoint(new Vector2(189f, 50f)));
		Assert.Equal((1164, 640), (ARUtil.RenderTargetWidth, ARUtil.RenderTargetHeight));

		var cam = new GameObject("eye").AddComponent<Camera>();
		cam.transform.position = new Vector3(0f, 0f, -10f);
		// The screen centre (582, 320) minus the margin, at depth 10 from a camera at z = -10.
		LibraryAlgorithmTests.Near(new Vector3(582f - 89f, 320f, 10f), ARUtil.WorldToScreenPoint(cam, Vector3.zero));
	}

	[Fact]
	public void ARUtilDrawsAnOpaqueBatchOpaqueAfterAnAdditiveOne()
	{
		ARUtil.GetManager();
		// Reads the private static decal material by reflection, so renaming mtlGUIImageD breaks
		// this test.
		var decal = (Material)typeof(ARUtil).GetField("mtlGUIImageD", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		var tex = new Texture2D(2, 2, TextureFormat.RGB24, false);

		// The additive batch must not set the decal material's texture; the opaque batch after it
		// must.
		ARUtil.PushImage(new Rect(0f, 0f, 2f, 2f), tex, new Rect(0f, 0f, 1f, 1f), Color.white, 0f, 1f, Vector2.zero, true);
		ARUtil.FlushImages(true);
		Assert.NotSame(tex, decal.mainTexture);

		ARUtil.PushImage(new Rect(0f, 0f, 2f, 2f), tex);
		ARUtil.FlushImages(true);
		Assert.Same(tex, decal.mainTexture);
	}
}
