/*
 * Takes isolated deep copies of a contract and order and derives a SHA-256 fingerprint of all
 * their field contents; it also declares the records carried on the market tick stream. Capture
 * clones both objects through one shared copy map. The private constructor then writes the copies
 * as nested JSON arrays straight into a hashing stream. CreateCopy hands out fresh clones, so
 * callers never touch the held objects. Clone and Write use the same type whitelist and the same
 * cached, sorted field list, so the fields that are copied are the fields that are hashed, in a
 * fixed order.
 */
using TALRIVO.Domain;
using System.Collections.Concurrent;
namespace TALRIVO.IB.Transport.Official;
internal sealed class NativeOrderSnapshot {
 /// <summary>
 /// MaxNodes caps the objects copied in one clone pass and the length of each list. MaxDepth caps
 /// nesting for both cloning and hashing.
 /// </summary>
 const int MaxNodes=4096,MaxDepth=32,MaxBytes=4_000_000;
 /// <summary>
 /// MemberwiseClone is protected, so it is fetched by reflection to shallow-copy any whitelisted
 /// object before its fields are replaced with deep copies.
 /// </summary>
 static readonly System.Reflection.MethodInfo Memberwise=typeof(object).GetMethod("MemberwiseClone",System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic)!;
 static readonly ConcurrentDictionary<Type,System.Reflection.FieldInfo[]> FieldCache=new();
 readonly IBApi.Contract _contract;
 readonly IBApi.Order _order;
 public string Fingerprint{get;}
 /// <summary>
 /// The contract and the order share one node counter, so the 65,536 limit covers both together.
 /// The library assembly version is hashed first, so a different library version gives a different
 /// fingerprint for the same values.
 /// </summary>
 NativeOrderSnapshot(IBApi.Contract contract,IBApi.Order order){_contract=contract;_order=order;using var hash=System.Security.Cryptography.IncrementalHash.CreateHash(System.Security.Cryptography.HashAlgorithmName.SHA256);using(var stream=new HashStream(hash)){using(var writer=new System.Text.Json.Utf8JsonWriter(stream)){writer.WriteStartArray();writer.WriteStringValue("dornera-native-order-v1");writer.WriteStringValue(typeof(IBApi.Order).Assembly.GetName().Version?.ToString());var path=new HashSet<object>(ReferenceEqualityComparer.Instance);var nodes=0;Write(writer,contract,path,ref nodes,0);Write(writer,order,path,ref nodes,0);writer.WriteEndArray();writer.Flush();}Fingerprint="native-v1:"+System.Convert.ToHexString(hash.GetHashAndReset());}}
 /// <summary>
 /// Using one copy map for both objects means an object referenced by both the contract and the
 /// order stays a single shared copy. The optional callback id is written only onto the copied
 /// order.
 /// </summary>
 public static NativeOrderSnapshot Capture(IBApi.Contract contract,IBApi.Order order,int? callbackOrderId=null){ArgumentNullException.ThrowIfNull(contract);ArgumentNullException.ThrowIfNull(order);var copies=new Dictionary<object,object>(ReferenceEqualityComparer.Instance);var c=(IBApi.Contract)Clone(contract,copies,0);var o=(IBApi.Order)Clone(order,copies,0);if(callbackOrderId.HasValue)o.OrderId=callbackOrderId.Value;return new(c,o);}
 public (IBApi.Contract Contract,IBApi.Order Order) CreateCopy(){var copies=new Dictionary<object,object>(ReferenceEqualityComparer.Instance);return((IBApi.Contract)Clone(_contract,copies,0),(IBApi.Order)Clone(_order,copies,0));}
 /// <summary>
 /// Zeroing TotalQuantity on a copy makes two orders that differ only in quantity produce the same
 /// result.
 /// </summary>
 public string QuantityIndependentFingerprint(){var (c,o)=CreateCopy();o.TotalQuantity=0m;return Capture(c,o).Fingerprint;}
 /// <summary>
 /// The copy is registered before its contents are cloned, so cycles and shared references resolve
 /// to that copy. Strings are immutable and value types are boxed copies, so both are returned as
 /// they are. Lists must have a parameterless constructor, because one is created through
 /// Activator.
 /// </summary>
 static object? Clone(object? value,Dictionary<object,object> copies,int depth){if(value is null)return null;var type=value.GetType();ValidateType(type);if(value is string s){if(s.Length>2_000_000)throw new InvalidDataException("Native parameter string is too large.");return s;}if(type.IsValueType)return value;if(depth>MaxDepth)throw new InvalidDataException("Native parameter nesting is too deep.");if(copies.TryGetValue(value,out var existing))return existing;if(copies.Count>=MaxNodes)throw new InvalidDataException("Too many native parameter objects.");if(value is System.Collections.IList list){if(list.Count>MaxNodes)throw new InvalidDataException("Native parameter list is too large.");var copiedList=(System.Collections.IList)Activator.CreateInstance(type)!;copies.Add(value,copiedList);foreach(var item in list)copiedList.Add(Clone(item,copies,depth+1));return copiedList;}
 // Every field, private and inherited ones included, is overwritten with a deep clone of the
 // source field's value.
 var copy=Memberwise.Invoke(value,null)!;copies.Add(value,copy);foreach(var field in Fields(type))field.SetValue(copy,Clone(field.GetValue(value),copies,depth+1));
 if(copy is IBApi.ContractCondition condition)condition.ContractResolver=(id,exchange)=>id.ToString(System.Globalization.CultureInfo.InvariantCulture)+"("+exchange+")";
 return copy;}
 /// <summary>
 /// Each value is written as an array of its type name and its payload. Doubles and floats are
 /// hashed as raw bits, so 1.0 becomes "3FF0000000000000" with no rounding. Decimal parts include
 /// the scale, so 1.0m and 1.00m hash differently. The path set holds only the current branch, so a
 /// shared non-cyclic object is written twice, while a true cycle throws. Flushing after every
 /// value keeps the stream's byte cap enforced as writing goes on.
 /// </summary>
 static void Write(System.Text.Json.Utf8JsonWriter writer,object? value,HashSet<object> path,ref int nodes,int depth){if(value is null){writer.WriteNullValue();return;}if(++nodes>65_536||depth>MaxDepth)throw new InvalidDataException("Native parameter graph exceeds fingerprint limits.");var type=value.GetType();ValidateType(type);writer.WriteStartArray();writer.WriteStringValue(type.FullName);if(value is string text)writer.WriteStringValue(text);
 else if(value is double d)writer.WriteStringValue(System.BitConverter.DoubleToInt64Bits(d).ToString("X16",System.Globalization.CultureInfo.InvariantCulture));
 else if(value is float f)writer.WriteStringValue(System.BitConverter.SingleToInt32Bits(f).ToString("X8",System.Globalization.CultureInfo.InvariantCulture));
 else if(value is decimal m){writer.WriteStartArray();foreach(var part in decimal.GetBits(m))writer.WriteNumberValue(part);writer.WriteEndArray();}else if(type.IsPrimitive||type.IsEnum)writer.WriteStringValue(Convert.ToString(value,System.Globalization.CultureInfo.InvariantCulture));
 else{if(!path.Add(value))throw new InvalidDataException("Cyclic native parameters are not supported.");writer.WriteStartArray();if(value is System.Collections.IList list)foreach(var item in list)Write(writer,item,path,ref nodes,depth+1);else foreach(var field in Fields(type)){writer.WriteStartArray();writer.WriteStringValue(field.DeclaringType!.FullName+":"+field.Name);Write(writer,field.GetValue(value),path,ref nodes,depth+1);writer.WriteEndArray();}writer.WriteEndArray();path.Remove(value);}writer.WriteEndArray();writer.Flush();}
 /// <summary>
 /// A write-only sink that feeds every byte into the incremental hash and throws once the total
 /// would pass 4,000,000 bytes. Position simply reports the byte count.
 /// </summary>
 sealed class HashStream:System.IO.Stream{System.Security.Cryptography.IncrementalHash hash;long _length;public HashStream(System.Security.Cryptography.IncrementalHash hash){this.hash=hash;}public override void Write(byte[] buffer,int offset,int count)=>Write(buffer.AsSpan(offset,count));public override void Write(ReadOnlySpan<byte> buffer){if(_length+buffer.Length>4_000_000)throw new InvalidDataException("Native parameter fingerprint input exceeds 4 MB.");hash.AppendData(buffer);_length+=buffer.Length;}public override bool CanRead=>false;public override bool CanSeek=>false;public override bool CanWrite=>true;public override long Length=>_length;public override long Position{get=>_length;set=>throw new NotSupportedException();}public override void Flush(){}public override int Read(byte[] buffer,int offset,int count)=>throw new NotSupportedException();public override long Seek(long offset,System.IO.SeekOrigin origin)=>throw new NotSupportedException();public override void SetLength(long value)=>throw new NotSupportedException();}
 /// <summary>
 /// Only strings, primitives, enums, decimals, List&lt;T&gt; and classes in the Order type's own
 /// namespace and assembly pass. Structs such as DateTime fail.
 /// </summary>
 static void ValidateType(Type type){if(type==typeof(string)||type.IsPrimitive||type.IsEnum||type==typeof(decimal))return;if(type.IsGenericType&&type.GetGenericTypeDefinition()==typeof(List<>))return;if(type.IsClass&&type.Assembly==typeof(IBApi.Order).Assembly&&type.Namespace==typeof(IBApi.Order).Namespace)return;throw new InvalidDataException("Unsupported native parameter type: "+type.FullName);}
 /// <summary>
 /// Fields are collected from every base type up to object and sorted by declaring type and then by
 /// name, giving a stable order. They are cached per concrete type.
 /// </summary>
 static System.Reflection.FieldInfo[] Fields(Type type)=>FieldCache.GetOrAdd(type,concrete=>{var values=new List<System.Reflection.FieldInfo>();for(var current=concrete;current is not null&&current!=typeof(object);current=current.BaseType)values.AddRange(current.GetFields(System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.DeclaredOnly).Where(field=>field.DeclaringType!=typeof(IBApi.ContractCondition)||field.Name!="<ContractResolver>k__BackingField"||field.FieldType!=typeof(Func<int,string,string>)));return values.OrderBy(field=>field.DeclaringType!.FullName,StringComparer.Ordinal).ThenBy(field=>field.Name,StringComparer.Ordinal).ToArray();});
}
public abstract record OfficialIbMarketTick;
public sealed record OfficialIbCapturePauseTick(CapturePauseInfo Pause):OfficialIbMarketTick;
public sealed record OfficialIbDepthResetTick(int RequestId,DateTimeOffset TimestampUtc):OfficialIbMarketTick;
/// <summary>
/// Record equality compares Completion by reference, so two barriers are equal only when they share
/// a completion source.
/// </summary>
public sealed record OfficialIbMarketBarrier(TaskCompletionSource Completion,bool InvalidateMarketFeeds=false):OfficialIbMarketTick;
/// <summary>
/// Pairs each tick with the ingress stamp taken when it arrived.
/// </summary>
public sealed record OfficialIbMarketEvent(MarketIngressStamp Ingress,OfficialIbMarketTick Tick);
