/*
 * Defines the records the smoke tool collects. Each record gives the same fields both as a CSV row
 * and as a JSON object, so either converter can format it. Character and environment records are
 * filled from profiling results by static From factories. Choreography records take their values
 * through a constructor.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Json;

///A collection of ProfilerData classes and their formatting methods.
namespace SmokeToolProfiling {
	/// One profiled data point; each converter asks it for its CSV row or its JSON object.
	public interface ProfilerData : ICSVConvertible, IJsonConvertible {
	}

	/// Character profile abstraction
	public class CharacterSmokeProfilerData : ICSVConvertible, IJsonConvertible, ProfilerData {
		///Serialize an instance of this class as a .csv
		public string ToCSV() {
			// The columns are name, triangles, vertices, meshes, materials and particle systems,
			// with no trailing comma.
			StringBuilder builder = new StringBuilder();

			builder.Append(_name).Append(",");
			builder.Append(_triangleCount).Append(",");
			builder.Append(_vertexCount).Append(",");
			builder.Append(_meshCount).Append(",");
			builder.Append(_materialCount).Append(",");
			builder.Append(_particleSystemCount);

			return builder.ToString();
		}

		public Json.Builder ToJson() {
			Json.Builder content = new Json.Builder();
			content["name"] = _name;
			content["triangles"] = _triangleCount;
			content["vertices"] = _vertexCount;
			content["meshes"] = _meshCount;
			content["materials"] = _materialCount;
			content["particleSystems"] = _particleSystemCount;
			return content;
		}

		///Describes the profiled character.
		public static CharacterSmokeProfilerData From(Profiling.CharacterProfile profile) {
			// Triangles come from TotalTriangleCount(). Materials and particle systems are counted
			// from the profile's collection sizes.
			return new CharacterSmokeProfilerData(){ _triangleCount = profile.TotalTriangleCount(), 
													 _vertexCount = profile.vertexCount,  
													 _meshCount = profile.meshCount,
													 _materialCount = profile.materials.Count,
													 _particleSystemCount = profile.particleSystems.Length,
													 _name = profile.name };
		}

		private int _triangleCount;
		private int _vertexCount;
		private int _meshCount;
		private int _materialCount;
		private int _particleSystemCount;
		private string _name;
	}


	/// Environment profile abstraction
	public class EnvironmentSmokeProfilerData : ICSVConvertible, IJsonConvertible, ProfilerData {
		public string ToCSV() {
			StringBuilder builder = new StringBuilder();

			// The columns are name, encounter, triangles, vertices and meshes, followed by any
			// warnings.
			builder.Append(_name).Append(",");
			builder.Append(_encounter).Append(",");
			builder.Append(_triangleCount).Append(",");
			builder.Append(_vertexCount).Append(",");
			builder.Append(_meshCount);

			// Each warning adds one more column, so rows vary in length. For example, two warnings
			// give a row of 7 fields.
			for( int i = 0; i < _warnings.Count; ++i ) {
				builder.Append(",").Append(_warnings[i]);
			}

			return builder.ToString();
		}

		public Json.Builder ToJson() {
			Json.Builder content = new Json.Builder();
			content["name"] = _name;
			content["encounter"] = _encounter;
			content["triangles"] = _triangleCount;
			content["vertices"] = _vertexCount;
			content["meshes"] = _meshCount;

			// Warnings become an indexed array, empty when there are none.
			Json.Builder warnings = new Json.Builder();
			for( int i = 0; i < _warnings.Count; ++i ) {
				warnings[i] = _warnings[i];
			}
			content["warnings"] = warnings;
			return content;
		}

		///Describes the profiled environment.
		public static EnvironmentSmokeProfilerData From(Profiling.EnvironmentProfile profile) {
			// The mesh count is the length of the profile's meshes array, not a separate counter.
			return new EnvironmentSmokeProfilerData(){ _name = profile.name,
													   _encounter = profile.encounter,
													   _vertexCount = profile.vertexCount,  
													   _triangleCount = profile.triangleCount, 
													   _meshCount = profile.meshes.Length,
													   _warnings = profile.warnings };
		}	

		private int _triangleCount;
		private int _vertexCount;
		private int _meshCount;
		private string _name, _encounter;
		/// <summary>
		/// The list starts empty, so an instance not filled by From formats with no warning
		/// columns.
		/// </summary>
		private List<string> _warnings = new List<string>();
	}

	public class ChoreographySmokeProfilerData : ICSVConvertible, IJsonConvertible, ProfilerData {
		public ChoreographySmokeProfilerData(string name, float overdraw, int peakParticleSystems) {
			_name = name;
			_overdraw = overdraw;
			_peakParticleSystems = peakParticleSystems;
		}

		public string ToCSV() {
			StringBuilder builder = new StringBuilder();

			builder.Append(_name).Append(",");
			// Invariant culture keeps the decimal point as a period, so a value like 1.5 does not
			// come out as 1,5 and break the comma-separated row.
			builder.Append(_overdraw.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(",");
			builder.Append(_peakParticleSystems);
			return builder.ToString();
		}

		public Json.Builder ToJson() {
			Json.Builder content = new Json.Builder();
			content["name"] = _name;
			content["overdraw"] = _overdraw;
			content["peakParticleSystems"] = _peakParticleSystems;
			return content;
		}

		private string _name = string.Empty;
		private float _overdraw = -1.0f;
		private int _peakParticleSystems = -1;
	}
}
