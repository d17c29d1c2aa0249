/*
 * Tests the game's JSON library on the rules other code relies on: text parsing and writing, the
 * compiled binary form read back directly and through AssetManifest, the FNV-1a string hash,
 * Builder, attribute-driven object conversion, fallback converters and deep merging. Each test
 * builds its own input, so no state is shared between them. Compact output from Writer.Write(v,
 * false) is the yardstick: two values count as equal when they write the same compact text.
 */
using System.Collections.Generic;
using System.IO;
using Json;
using Xunit;

/// <summary>
/// The rules of the game's JSON library that the content pipeline and the server traffic rest on.
/// </summary>
public class JsonTests
{
	/// <summary>
	/// One sample covers every value kind: escapes, an int (12), a fraction (2.5), a number past
	/// int range (3000000000 &gt; 2147483647, so Long), both booleans, null, an empty object and an
	/// exponent (-1.5e3 = -1500).
	/// </summary>
	private const string Sample =
		"{\"zeta\":1,\"alpha\":\"quote\\\" slash\\\\ line\\n tab\\t \\u00e9\",\"list\":[12,2.5,3000000000,true,false,null,{}],\"obj\":{\"k\":-1.5e3}}";

	[Fact]
	public void TextRoundTripKeepsEscapesNumbersAndMemberOrder()
	{
		Value v = Parser.Parse(Sample);

		// Members keep the order they were written in, not sorted order, since "zeta" stays first.
		Assert.Equal(new[] { "zeta", "alpha", "list", "obj" }, v.MemberNames);
		Assert.Equal("quote\" slash\\ line\n tab\t \u00e9", v["alpha"].AsString);
		Assert.Equal(ValueType.Int, v["list"][0].Type);
		Assert.Equal(ValueType.Float, v["list"][1].Type);
		Assert.Equal(ValueType.Long, v["list"][2].Type);
		Assert.Equal(3000000000L, v["list"][2].AsLong);
		Assert.True(v["list"][5].IsNull);
		Assert.Equal(-1500f, v["obj"]["k"].AsFloat);
		// Indexing a missing member, and then indexing into that result, yields a null value
		// instead of throwing.
		Assert.True(v["missing"]["deeper"].IsNull);

		string compact = Writer.Write(v, false);
		Assert.Equal(compact, Writer.Write(Parser.Parse(compact), false));
		// The indented form with two-space steps must read back to the same compact text.
		Assert.Equal(compact, Writer.Write(Parser.Parse(Writer.Write(v, true, "  ")), false));
	}

	[Fact]
	public void CompiledFormReadsBackAsTheSameValue()
	{
		Value v = Parser.Parse(Sample);
		MemoryStream stream = new MemoryStream();
		// The third argument given here must be given again to Compiler.Parse; reading with 4
		// instead of 3 throws InvalidDataException.
		Compiler.Compile(v, stream, 3u, 0u);
		byte[] bytes = stream.ToArray();

		Value compiled = Compiler.Parse(bytes, bytes.Length, 3u);
		Assert.Equal(Writer.Write(v, false), Writer.Write(compiled, false));
		Assert.Equal("quote\" slash\\ line\n tab\t \u00e9", compiled["alpha"].AsString);
		Assert.Equal(Writer.Write(v, false), Writer.Write(Compiler.Parse(new MemoryStream(bytes), 3u), false));

		Assert.Throws<InvalidDataException>(() => Compiler.Parse(bytes, bytes.Length, 4u));
		// Flipping the bits of the last byte must be detected on read, not return a damaged value.
		bytes[bytes.Length - 1] ^= 0xFF;
		Assert.Throws<InvalidDataException>(() => Compiler.Parse(bytes, bytes.Length, 3u));
	}

	[Fact]
	public void CompiledManifestLoadsThroughAssetManifest()
	{
		Value manifest = Parser.Parse(
			"{\"revision\":7," +
			"\"assets\":{\"hero_a\":{\"v\":3,\"c\":4000000000,\"b\":\"heroes\",\"p\":\"Assets/Heroes\",\"l\":false}}," +
			"\"bundles\":{\"heroes\":{\"hash\":\"ab12\",\"bytes\":5000000000,\"crc\":4000000001,\"mainAsset\":\"hero_a\",\"dependencies\":[\"shared\"]}}}");
		MemoryStream stream = new MemoryStream();
		Compiler.Compile(manifest, stream, 0, 0);

		AssetManifest loaded = new AssetManifest();
		Assert.True(loaded.LoadFromStream(stream));

		int version;
		uint crc;
		bool forcedLocal;
		Assert.Equal(7, loaded.Revision);
		// The location is the asset's bundle "b" and the version its "v", but the crc out value is
		// the bundle's 4000000001, not the asset's "c" of 4000000000.
		Assert.Equal("heroes", loaded.GetResourceLocation("hero_a", true, out version, out crc, out forcedLocal));
		Assert.Equal(3, version);
		Assert.Equal(4000000001u, crc);
		Assert.Equal("ab12", loaded.GetHashByBundleName("heroes"));
		Assert.Equal(new[] { "shared" }, loaded.GetBundleDependenciesForBundle("heroes"));
		Assert.False(loaded.AssetExists("missing"));
	}

	[Fact]
	public void FnvHash32StringIsFnv1a()
	{
		// An empty string leaves the hash at the FNV-1a 32-bit offset basis; "foobar" checks a
		// full string.
		Assert.Equal(0x811C9DC5u, Compiler.FnvHash32String(""));
		Assert.Equal(0xBF9CF968u, Compiler.FnvHash32String("foobar"));
	}

	/// <summary>
	/// Each input breaks one rule: a member with no value, an unclosed array, a missing colon, an
	/// unterminated string, a truncated literal, and a second value after a complete one.
	/// </summary>
	[Theory]
	[InlineData("{\"a\":}")]
	[InlineData("[1,2")]
	[InlineData("{\"a\" 1}")]
	[InlineData("\"open")]
	[InlineData("tru")]
	[InlineData("1 2")]
	public void BadTextThrowsParseException(string text)
	{
		Assert.Throws<Parser.ParseException>(() => Parser.Parse(text));
	}

	[Fact]
	public void BuilderMakesNestedObjectsAndArraysOnlyWhenSet()
	{
		Builder data = new Builder();
		data["ID"] = "battle";
		data["IsPVP"] = false;
		// Setting into an unset member creates the nested object; setting index 1 of a new array
		// fills index 0 with null, as the expected text shows.
		data["DefenderSuperteam"]["Index"] = 0;
		data["AttackerCharacters"][1] = new Builder(Factory.CreateString("h7"));
		data["Heroes"] = Builder.Build(new List<string> { "a", "b" }, Factory.CreateString);
		data["Cooldowns"] = Builder.Build(new Dictionary<string, int> { { "fire", 2 } }, Factory.CreateInt);
		// Sanitizing drops the control character and the surrounding spaces, leaving "Knights".
		data["Name"] = data.CreateStringSanitized("  Knights\u0007 ");
		// Only reading a member adds nothing: "NeverSet" is absent from the expected text.
		Builder onlyRead = data["NeverSet"];

		Assert.Equal(
			"{\"ID\":\"battle\",\"IsPVP\":false,\"DefenderSuperteam\":{\"Index\":0},\"AttackerCharacters\":[null,\"h7\"]," +
			"\"Heroes\":[\"a\",\"b\"],\"Cooldowns\":{\"fire\":2},\"Name\":\"Knights\"}",
			Writer.Write(data, false));
	}

	private enum Rank { None, Member, Leader }

	private class Message
	{
		/// <summary>
		/// A private field counts when tagged; the NonParsable and untagged members stay out of the
		/// result, so they read as null.
		/// </summary>
		[Parsable("id")] private string _id = "m1";
		[Parsable("rank")] public Rank Rank { get; set; } = Rank.Leader;
		[Parsable("tags")] public List<string> Tags = new List<string> { "x" };
		[NonParsable] public int Cache = 9;
		public int Untagged = 1;
	}

	[Fact]
	public void ParseObjectWritesParsableMembersUnderTheirNames()
	{
		Value v = Parser.ParseObject(new Message());

		Assert.Equal("m1", v["id"].AsString);
		Assert.Equal(Rank.Leader, Converter.AsEnum<Rank>(v["rank"]));
		Assert.Equal("x", v["tags"][0].AsString);
		Assert.True(v["Cache"].IsNull);
		Assert.True(v["Untagged"].IsNull);
	}

	[Fact]
	public void ConvertersFallBackOnMissingValues()
	{
		Value v = Parser.Parse("{\"rank\":\"leader\",\"n\":3,\"bad\":\"nope\",\"map\":{\"a\":1,\"b\":2}}");

		// The lowercase text "leader" still matches Rank.Leader; a string naming no member, or a
		// missing value, gives the fallback.
		Assert.Equal(Rank.Leader, Converter.AsEnum<Rank>(v["rank"]));
		Assert.Equal(Rank.Member, Converter.AsEnum(v["bad"], Rank.Member));
		Assert.Equal(Rank.Member, v["missing"].AsEnum(Rank.Member));
		Assert.Equal(3, Converter.AsInt(v["n"], 12));
		Assert.Equal(12, Converter.AsInt(v["missing"], 12));
		Assert.True(Converter.AsBoolean(v["missing"], true));
		Assert.Equal(2, v["map"].AsObjectDictionary(Converter.AsInt)["b"]);
		Assert.Null(Converter.AsStringList(v["missing"], null));
	}

	[Fact]
	public void MergeIsDeep()
	{
		Value target = Parser.Parse("{\"a\":{\"x\":1,\"y\":2},\"l\":[1,2]}");
		Merger.Merge(ref target, Parser.Parse("{\"a\":{\"y\":3,\"z\":4},\"l\":[9],\"n\":\"new\",\"skip\":null}"));

		// Nested objects merge member by member, arrays by index so [9] over [1,2] gives [9,2],
		// new members are added, and a null in the source adds nothing.
		Assert.Equal("{\"a\":{\"x\":1,\"y\":3,\"z\":4},\"l\":[9,2],\"n\":\"new\"}", Writer.Write(target, false));
	}
}
