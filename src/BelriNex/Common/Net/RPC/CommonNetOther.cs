/*
 * Wraps three call interfaces in ways that run side by side. Tee classes forward each call to two
 * targets in turn. Logger classes turn each call into one text line and add it to a string
 * collection. A proxy serializes editor calls for an invoker, and a handler decodes incoming
 * informer-event messages and dispatches them to an implementation. Messages have the same shape
 * in both directions: a 7-bit command number, a 32-bit check value, then the arguments in
 * declaration order. InfoIo and InformerEventsIo supply the static readers and writers for
 * ClanInfo and UserInfo that this layout uses.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using Common.Net;
using BelriNex.Model.Clan;
using BelriNex.Model.Types;
using BelriNex.Model.User;
namespace BelriNex.Common.Net.RPC
{
  /// <summary>
  /// Holds no state and no methods beyond a parameterless constructor.
  /// </summary>
  public sealed class EditorIo
  {
    public EditorIo()
    {
    }
    
  }
  /// <summary>
  /// Sends every IEditor call to _pipe1 and then to _pipe2 with identical arguments. No call is
  /// guarded, so if the first pipe throws, the second is never reached.
  /// </summary>
  public sealed class EditorTee: IEditor
  {
    IEditor _pipe1;
    IEditor _pipe2;
    public EditorTee(IEditor pipe1, IEditor pipe2)
    {
      _pipe1 = pipe1;
      _pipe2 = pipe2;
    }

    /// <summary>
    /// Does the same as the constructor and stores both references as given, without null checks.
    /// </summary>
    public static EditorTee Instantiate(IEditor pipe1, IEditor pipe2)
    {
      return new EditorTee(pipe1, pipe2);
    }


    public void ChangeLevel(int index, int level)
    {
      _pipe1.ChangeLevel(index, level);
      _pipe2.ChangeLevel(index, level);
    }
  
    public void ChangeUnitLevel(WeaponType type, int id, int level)
    {
      _pipe1.ChangeUnitLevel(type, id, level);
      _pipe2.ChangeUnitLevel(type, id, level);
    }
  
    public void AddObstacle(int id, FVector position, Rotation rotation)
    {
      _pipe1.AddObstacle(id, position, rotation);
      _pipe2.AddObstacle(id, position, rotation);
    }
  
    public void MoveObstacle(int index, FVector position, Rotation rotation)
    {
      _pipe1.MoveObstacle(index, position, rotation);
      _pipe2.MoveObstacle(index, position, rotation);
    }
  
    public void Upload(ByteView data)
    {
      _pipe1.Upload(data);
      _pipe2.Upload(data);
    }
  }
  /// <summary>
  /// Records each IEditor call as one string of the form IEditor.Method[id](args) in _feed. The
  /// bracketed id is written only when _id.Empty is false. Nothing is forwarded anywhere else.
  /// </summary>
  public sealed class EditorLogger: IEditor
  {
    ICollection<string> _feed;
    ObjectId _id;
    public EditorLogger(ICollection<string> feed, ObjectId id)
    {
      _feed = feed;
      _id = id;
    }

    /// <summary>
    /// Does not set _id, so whether lines carry a bracketed id depends on what Empty returns for
    /// the field's default value.
    /// </summary>
    public EditorLogger(ICollection<string> feed)
    {
      _feed = feed;
    }

    public static EditorLogger Instantiate(ICollection<string> feed, ObjectId id)
    {
      return new EditorLogger(feed, id);
    }

    public static EditorLogger Instantiate(ICollection<string> feed)
    {
      return new EditorLogger(feed);
    }


    public void ChangeLevel(int index, int level)
    {
      // Example: with index 3, level 7 and an empty _id, the line added is IEditor.ChangeLevel(3,
      // 7). With a non-empty _id, its string form goes in square brackets before the opening
      // parenthesis.
      StringBuilder sb = new StringBuilder();
      sb.Append("IEditor.ChangeLevel");
      if (! _id.Empty)
      {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
  
      sb.Append(index);
      sb.Append(", ");
  
      sb.Append(level);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  
    public void ChangeUnitLevel(WeaponType type, int id, int level)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IEditor.ChangeUnitLevel");
      if (! _id.Empty)
      {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
  
      // The enum is appended through its ToString, which gives the member name for a defined value
      // and the number otherwise.
      sb.Append(type);
      sb.Append(", ");
  
      sb.Append(id);
      sb.Append(", ");
  
      sb.Append(level);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  
    public void AddObstacle(int id, FVector position, Rotation rotation)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IEditor.AddObstacle");
      if (! _id.Empty)
      {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
  
      sb.Append(id);
      sb.Append(", ");
  
      // Position and rotation use their own ToString. Arguments are separated by a comma and a
      // space, as in every logger here.
      sb.Append(position);
      sb.Append(", ");
  
      sb.Append(rotation);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  
    public void MoveObstacle(int index, FVector position, Rotation rotation)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IEditor.MoveObstacle");
      if (! _id.Empty)
      {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
  
      sb.Append(index);
      sb.Append(", ");
  
      sb.Append(position);
      sb.Append(", ");
  
      sb.Append(rotation);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  
    public void Upload(ByteView data)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IEditor.Upload");
      if (! _id.Empty)
      {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
  
      // The payload is appended through its ToString as one value, not byte by byte like the byte
      // array in InformerEventsLogger.Info.
      sb.Append(data);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  }
  /// <summary>
  /// Client-side serializer: each IEditor call becomes a message sent through _invoker, tagged with
  /// this proxy's _id. Nothing is returned, and no reply is awaited in this code.
  /// </summary>
  public sealed class EditorProxy: IEditor
  {
    IVoidInvoker _invoker;
    ObjectId _id;
    public EditorProxy(IVoidInvoker invoker, ObjectId id)
    {
      _invoker = invoker;
      _id = id;
    }

    public static EditorProxy Instantiate(IVoidInvoker invoker, ObjectId id)
    {
      return new EditorProxy(invoker, id);
    }
  
    #region IEditor implementation
    public void ChangeLevel(int index, int level)
    {
      // Each method writes into the writer returned by ThisThread.Writer(): its own command number
      // (1 to 5 across the five methods), then a fixed 32-bit value specific to the method, then
      // the arguments. It then passes the writer to the invoker with the same constant first
      // argument in every method. The receiving side must read fields in exactly this order.
      ByteWriter __env = ThisThread.Writer();
      __env.Write7BitEncodedInt(1);
      __env.WriteUInt32(3874635436u);
      __env.Write7BitEncodedInt(index);
      __env.Write7BitEncodedInt(level);
      _invoker.Invoke(21, _id, __env);
    }
  
    public void ChangeUnitLevel(WeaponType type, int id, int level)
    {
      ByteWriter __env = ThisThread.Writer();
      __env.Write7BitEncodedInt(2);
      __env.WriteUInt32(2741360345u);
      // Enums travel as their int value, so reordering WeaponType members changes what a receiver
      // decodes.
      __env.Write7BitEncodedInt((int)type);
      __env.Write7BitEncodedInt(id);
      __env.Write7BitEncodedInt(level);
      _invoker.Invoke(21, _id, __env);
    }
  
    public void AddObstacle(int id, FVector position, Rotation rotation)
    {
      ByteWriter __env = ThisThread.Writer();
      __env.Write7BitEncodedInt(3);
      __env.WriteUInt32(866115144u);
      __env.Write7BitEncodedInt(id);
      // Position is written with FVectorIo's encoding. Rotation goes as its int value, cast the
      // same way as the enum in ChangeUnitLevel.
      FVectorIo.WriteFVector(__env, position);
      __env.Write7BitEncodedInt((int)rotation);
      _invoker.Invoke(21, _id, __env);
    }
  
    public void MoveObstacle(int index, FVector position, Rotation rotation)
    {
      ByteWriter __env = ThisThread.Writer();
      __env.Write7BitEncodedInt(4);
      __env.WriteUInt32(578443570u);
      __env.Write7BitEncodedInt(index);
      FVectorIo.WriteFVector(__env, position);
      __env.Write7BitEncodedInt((int)rotation);
      _invoker.Invoke(21, _id, __env);
    }
  
    public void Upload(ByteView data)
    {
      ByteWriter __env = ThisThread.Writer();
      __env.Write7BitEncodedInt(5);
      __env.WriteUInt32(1192317459u);
      // The payload is written with ByteViewUtils.WriteByteView. The handler in this file reads
      // the same kind of value with ByteViewUtils.ReadByteView.
      ByteViewUtils.WriteByteView(__env, data);
      _invoker.Invoke(21, _id, __env);
    }
    #endregion
  }

  /// <summary>
  /// Offers serializers for ClanInfo and UserInfo both as static methods and through type-keyed
  /// lookups, so generic code can fetch a reader or writer by TValue without naming the method.
  /// </summary>
  public sealed class InfoIo : IIoProvider
  {
    /// <summary>
    /// Maps a type to an action that fills an existing instance from a reader. Only ClanInfo is
    /// registered.
    /// </summary>
    Dictionary<Type, Delegate> _implReadUpdate;

    /// <summary>
    /// Maps a type to a function that reads and returns a new instance. ClanInfo and UserInfo are
    /// registered.
    /// </summary>
    Dictionary<Type, Delegate> _implRead;

    /// <summary>
    /// Maps a type to an action that writes an instance. ClanInfo and UserInfo are registered.
    /// </summary>
    Dictionary<Type, Delegate> _implWrite;
    /// <summary>
    /// Builds all three tables by reflection on each construction. The Get methods look into these
    /// dictionaries, so an instance is usable only after this constructor completes.
    /// </summary>
    public InfoIo()
    {
      InitReadUpdate();
      InitRead();
      InitWrite();
    }

    #region BelriNex.Model.Clan.ClanInfo

    public static ClanInfo ReadClanInfo(ByteReader data)
    {
      // Object initializers evaluate left to right, so fields are read in the order Id, Name,
      // Icon, Members, which matches WriteClanInfo. Changing the order in one method needs the
      // same change in the other.
      return new ClanInfo() { Id = ObjectIdUtils.ReadObjectId(data), Name = data.ReadString(), Icon = data.Read7BitEncodedInt(), Members = data.Read7BitEncodedInt() };
    }

    /// <summary>
    /// Overwrites all four fields of an existing instance in the same order as the returning
    /// overload, for callers that reuse objects.
    /// </summary>
    public static void ReadClanInfo(ByteReader data, ClanInfo result)
    {
      result.Id = ObjectIdUtils.ReadObjectId(data);
      result.Name = data.ReadString();
      result.Icon = data.Read7BitEncodedInt();
      result.Members = data.Read7BitEncodedInt();
    }

    public static void WriteClanInfo(ByteWriter data, ClanInfo value)
    {
      ObjectIdUtils.WriteObjectId(data, value.Id);
      data.WriteString(value.Name);
      data.Write7BitEncodedInt(value.Icon);
      data.Write7BitEncodedInt(value.Members);
    }
    #endregion // BelriNex.Model.Clan.ClanInfo
    #region BelriNex.Model.User.UserInfo

    public static UserInfo ReadUserInfo(ByteReader data)
    {
      // Reads in the order Id, Level, League, Name, Country, Clan, ClanRank, Rating, which mirrors
      // WriteUserInfo. ClanRank travels as an int and is cast back to the enum.
      return new UserInfo() { Id = ObjectIdUtils.ReadObjectId(data), Level = data.Read7BitEncodedInt(), League = data.Read7BitEncodedInt(), Name = data.ReadString(), Country = data.Read7BitEncodedInt(), Clan = ObjectIdUtils.ReadObjectId(data), ClanRank = (ClanRank)data.Read7BitEncodedInt(), Rating = data.Read7BitEncodedInt() };
    }

    public static void WriteUserInfo(ByteWriter data, UserInfo value)
    {
      ObjectIdUtils.WriteObjectId(data, value.Id);
      data.Write7BitEncodedInt(value.Level);
      data.Write7BitEncodedInt(value.League);
      data.WriteString(value.Name);
      data.Write7BitEncodedInt(value.Country);
      ObjectIdUtils.WriteObjectId(data, value.Clan);
      data.Write7BitEncodedInt((int)value.ClanRank);
      data.Write7BitEncodedInt(value.Rating);
    }
    #endregion // BelriNex.Model.User.UserInfo

    void InitReadUpdate()
    {
      _implReadUpdate = new Dictionary<Type, Delegate>();
      Type self = typeof(InfoIo);
      System.Reflection.MethodInfo mi;
      Type dt;
      // Giving the parameter types selects the two-argument ReadClanInfo overload; the name alone
      // would match two methods.
      mi = self.GetMethod("ReadClanInfo", new Type[] { typeof(ByteReader), typeof(ClanInfo) });
      dt = typeof(Action<ByteReader, ClanInfo>);
      // Dictionary.Add throws on a repeated key, so each type can be registered only once per
      // table.
      _implReadUpdate.Add(typeof(ClanInfo), Delegate.CreateDelegate(dt, mi));
    }

    /// <summary>
    /// Returns null for an unregistered type. For example, GetReadUpdate&lt;UserInfo&gt;() is null
    /// because only ClanInfo is registered in this table. For a registered type the cast cannot
    /// fail, because the stored delegate was created with exactly Action&lt;ByteReader, TValue&gt;
    /// under key typeof(TValue).
    /// </summary>
    public Action<ByteReader, TValue> GetReadUpdate<TValue>()
    {
      Delegate del;
      if (_implReadUpdate.TryGetValue(typeof(TValue), out del))
        return (Action<ByteReader, TValue>)((object)del);
      return null;
    }

    void InitRead()
    { 
      _implRead = new Dictionary<Type, Delegate>();
      Type self = typeof(InfoIo);
      System.Reflection.MethodInfo mi;
      Type dt;
      mi = self.GetMethod("ReadClanInfo", new Type[] { typeof(ByteReader) });
      dt = typeof(Func<ByteReader, ClanInfo>);
      _implRead.Add(typeof(ClanInfo), Delegate.CreateDelegate(dt, mi));
      mi = self.GetMethod("ReadUserInfo", new Type[] { typeof(ByteReader) });
      dt = typeof(Func<ByteReader, UserInfo>);
      _implRead.Add(typeof(UserInfo), Delegate.CreateDelegate(dt, mi));
    }

    /// <summary>
    /// GetRead&lt;ClanInfo&gt; and GetRead&lt;UserInfo&gt; return the static readers. Any other
    /// type yields null, which callers have to check before invoking.
    /// </summary>
    public Func<ByteReader, TValue> GetRead<TValue>()
    {
      Delegate del;
      if (_implRead.TryGetValue(typeof(TValue), out del))
        return (Func<ByteReader, TValue>)((object)del);
      return null;
    }

    void InitWrite()
    {
      _implWrite = new Dictionary<Type, Delegate>();
      Type self = typeof(InfoIo);
      System.Reflection.MethodInfo mi;
      Type dt;
      mi = self.GetMethod("WriteClanInfo", new Type[] { typeof(ByteWriter), typeof(ClanInfo) });
      dt = typeof(Action<ByteWriter, ClanInfo>);
      _implWrite.Add(typeof(ClanInfo), Delegate.CreateDelegate(dt, mi));
      mi = self.GetMethod("WriteUserInfo", new Type[] { typeof(ByteWriter), typeof(UserInfo) });
      dt = typeof(Action<ByteWriter, UserInfo>);
      _implWrite.Add(typeof(UserInfo), Delegate.CreateDelegate(dt, mi));
    }

    /// <summary>
    /// Works like GetRead but for writers: ClanInfo and UserInfo resolve, and every other type
    /// gives null.
    /// </summary>
    public Action<ByteWriter, TValue> GetWrite<TValue>()
    {
      Delegate del;
      if (_implWrite.TryGetValue(typeof(TValue), out del))
        return (Action<ByteWriter, TValue>)((object)del);
      return null;
    }
  }
  /// <summary>
  /// Holds the static ClanInfo readers that InformerEventsHandler uses to decode arguments. Field
  /// order is the same as in InfoIo's ClanInfo reader and writer.
  /// </summary>
  public sealed class InformerEventsIo
  {
    public InformerEventsIo()
    {
    }
    
    #region BelriNex.Model.Clan.ClanInfo

    public static ClanInfo ReadClanInfo(ByteReader data)
    {
      return new ClanInfo() { Id = ObjectIdUtils.ReadObjectId(data), Name = data.ReadString(), Icon = data.Read7BitEncodedInt(), Members = data.Read7BitEncodedInt() };
    }

    public static void ReadClanInfo(ByteReader data, ClanInfo result)
    {
      result.Id = ObjectIdUtils.ReadObjectId(data);
      result.Name = data.ReadString();
      result.Icon = data.Read7BitEncodedInt();
      result.Members = data.Read7BitEncodedInt();
    }
    #endregion // BelriNex.Model.Clan.ClanInfo
  }
  /// <summary>
  /// Sends every IInformerEvents call to _pipe1 and then to _pipe2 with the same arguments. An
  /// exception from the first pipe stops the second call.
  /// </summary>
  public sealed class InformerEventsTee: IInformerEventsBase, IInformerEvents
  {
    IInformerEvents _pipe1;
    IInformerEvents _pipe2;
    public InformerEventsTee(IInformerEvents pipe1, IInformerEvents pipe2)
    {
      _pipe1 = pipe1;
      _pipe2 = pipe2;
    }

    public static InformerEventsTee Instantiate(IInformerEvents pipe1, IInformerEvents pipe2)
    {
      return new InformerEventsTee(pipe1, pipe2);
    }


    public void Info(int kind, ObjectId id, byte[] data)
    {
      _pipe1.Info(kind, id, data);
      _pipe2.Info(kind, id, data);
    }
  
    public void UserProfile(ObjectId id, ByteView data, ClanInfo clanInfo)
    {
      _pipe1.UserProfile(id, data, clanInfo);
      _pipe2.UserProfile(id, data, clanInfo);
    }
  
    public void ClanProfile(ObjectId id, ByteView data)
    {
      _pipe1.ClanProfile(id, data);
      _pipe2.ClanProfile(id, data);
    }
  
    public void BattleData(ObjectId id, ByteView data)
    {
      _pipe1.BattleData(id, data);
      _pipe2.BattleData(id, data);
    }
  
    /// <summary>
    /// Both pipes receive the same enumerable instance, so each of them may enumerate it on its
    /// own.
    /// </summary>
    public void FindResult(int serial, IEnumerable<ClanInfo> clans)
    {
      _pipe1.FindResult(serial, clans);
      _pipe2.FindResult(serial, clans);
    }
  }
  /// <summary>
  /// Formats calls like EditorLogger, but with the prefix IInformerEvents, and appends each line to
  /// _feed.
  /// </summary>
  public sealed class InformerEventsLogger: IInformerEventsBase, IInformerEvents
  {
    ICollection<string> _feed;
    ObjectId _id;
    public InformerEventsLogger(ICollection<string> feed, ObjectId id)
    {
      _feed = feed;
      _id = id;
    }

    public InformerEventsLogger(ICollection<string> feed)
    {
      _feed = feed;
    }

    public static InformerEventsLogger Instantiate(ICollection<string> feed, ObjectId id)
    {
      return new InformerEventsLogger(feed, id);
    }

    public static InformerEventsLogger Instantiate(ICollection<string> feed)
    {
      return new InformerEventsLogger(feed);
    }


    public void Info(int kind, ObjectId id, byte[] data)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IInformerEvents.Info");
      if (! _id.Empty)
      {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
  
      sb.Append(kind);
      sb.Append(", ");
  
      sb.Append(id);
      sb.Append(", ");
  
      // The byte array is written element by element through Output.AppendEnumerable. Its own
      // ToString would give only the type name.
      Output.AppendEnumerable<byte>(sb, data);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  
    public void UserProfile(ObjectId id, ByteView data, ClanInfo clanInfo)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IInformerEvents.UserProfile");
      if (! _id.Empty)
      {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
  
      sb.Append(id);
      sb.Append(", ");
  
      sb.Append(data);
      sb.Append(", ");
  
      sb.Append(clanInfo);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  
    public void ClanProfile(ObjectId id, ByteView data)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IInformerEvents.ClanProfile");
      if (! _id.Empty)
      {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
  
      sb.Append(id);
      sb.Append(", ");
  
      sb.Append(data);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  
    public void BattleData(ObjectId id, ByteView data)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IInformerEvents.BattleData");
      if (! _id.Empty)
      {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
  
      sb.Append(id);
      sb.Append(", ");
  
      sb.Append(data);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  
    public void FindResult(int serial, IEnumerable<ClanInfo> clans)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IInformerEvents.FindResult");
      if (! _id.Empty)
      {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
  
      sb.Append(serial);
      sb.Append(", ");
  
      // The clans are listed through Output.AppendEnumerable, each one shown by its own ToString.
      Output.AppendEnumerable<ClanInfo>(sb, clans);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  }
  /// <summary>
  /// Server-side decoder: ObjectCommand reads a command number and picks a static route from
  /// RoutingTable. That route reads the rest of the message, calls _impl, and reports the outcome
  /// to the waiter.
  /// </summary>
  public sealed class InformerEventsHandler: ICommandHandler
  {
    IInformerEvents _impl;
    ILogger _log;
    public InformerEventsHandler(IInformerEvents impl, ILogger log)
    {
      _impl = impl;
      _log = log;
    }

    /// <summary>
    /// Built once by CreateRouting when the type is initialized and shared by all handler
    /// instances.
    /// </summary>
    static RouterType[] RoutingTable = CreateRouting();

    public static InformerEventsHandler Instantiate(IInformerEvents impl, ILogger log)
    {
      return new InformerEventsHandler(impl, log);
    }
  
    private static void Info(IInformerEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      try
      {
        // The route accepts its own expected check value or 0, so a sender that writes 0 skips the
        // check. Any other value is reported as WrongHash before any argument is read.
        uint __hashCode = data__.ReadUInt32();
        if (__hashCode != 4274225317 && __hashCode != 0)
        {
          log__.Error("Info bad hash 4274225317 expected, but {0} received", __hashCode);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
        }
        int kind;
        kind = data__.Read7BitEncodedInt();
        ObjectId id;
        id = ObjectIdUtils.ReadObjectId(data__);
        byte[] data;
        // The bytes arrive with a length prefix, which ReadBytesWithLen consumes.
        data = ByteReaderUtils.ReadBytesWithLen(data__);
        impl__.Info(kind, id, data);
        // Processed is reached only if the implementation returned normally; otherwise one of the
        // catches below replies instead.
        waiter__.Processed(null);
      }
      catch (InvokationException error)
      {
        // An InvokationException counts as an expected failure: it is logged at Info level, and
        // its own result code and message go back to the caller.
        log__.Info("Info failed: {0}", error);
        waiter__.Failed(error.Result, error.Message); 
      }
      catch (Exception error)
      {
        // Any other exception is logged as an error and reported only as Unexpected, without its
        // message.
        log__.Error(error, "Info failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception"); 
      }
    }
  
    private static void UserProfile(IInformerEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      try
      {
        uint __hashCode = data__.ReadUInt32();
        if (__hashCode != 1554967816 && __hashCode != 0)
        {
          log__.Error("UserProfile bad hash 1554967816 expected, but {0} received", __hashCode);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
        }
        ObjectId id;
        id = ObjectIdUtils.ReadObjectId(data__);
        ByteView data;
        data = ByteViewUtils.ReadByteView(data__);
        ClanInfo clanInfo;
        // ClanInfo is decoded inline, after the ByteView, with InformerEventsIo.ReadClanInfo.
        clanInfo = InformerEventsIo.ReadClanInfo(data__);
        impl__.UserProfile(id, data, clanInfo);
        waiter__.Processed(null);
      }
      catch (InvokationException error)
      {
        log__.Info("UserProfile failed: {0}", error);
        waiter__.Failed(error.Result, error.Message); 
      }
      catch (Exception error)
      {
        log__.Error(error, "UserProfile failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception"); 
      }
    }
  
    private static void ClanProfile(IInformerEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      try
      {
        uint __hashCode = data__.ReadUInt32();
        if (__hashCode != 2491697373 && __hashCode != 0)
        {
          log__.Error("ClanProfile bad hash 2491697373 expected, but {0} received", __hashCode);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
        }
        ObjectId id;
        id = ObjectIdUtils.ReadObjectId(data__);
        ByteView data;
        data = ByteViewUtils.ReadByteView(data__);
        impl__.ClanProfile(id, data);
        waiter__.Processed(null);
      }
      catch (InvokationException error)
      {
        log__.Info("ClanProfile failed: {0}", error);
        waiter__.Failed(error.Result, error.Message); 
      }
      catch (Exception error)
      {
        log__.Error(error, "ClanProfile failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception"); 
      }
    }
  
    private static void BattleData(IInformerEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      try
      {
        uint __hashCode = data__.ReadUInt32();
        if (__hashCode != 1137855049 && __hashCode != 0)
        {
          log__.Error("BattleData bad hash 1137855049 expected, but {0} received", __hashCode);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
        }
        ObjectId id;
        id = ObjectIdUtils.ReadObjectId(data__);
        ByteView data;
        data = ByteViewUtils.ReadByteView(data__);
        impl__.BattleData(id, data);
        waiter__.Processed(null);
      }
      catch (InvokationException error)
      {
        log__.Info("BattleData failed: {0}", error);
        waiter__.Failed(error.Result, error.Message); 
      }
      catch (Exception error)
      {
        log__.Error(error, "BattleData failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception"); 
      }
    }
  
    private static void FindResult(IInformerEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
      try
      {
        uint __hashCode = data__.ReadUInt32();
        if (__hashCode != 1242875177 && __hashCode != 0)
        {
          log__.Error("FindResult bad hash 1242875177 expected, but {0} received", __hashCode);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
        }
        int serial;
        serial = data__.Read7BitEncodedInt();
        IEnumerable<ClanInfo> clans;
        // ReadEnumerable applies InformerEventsIo.ReadClanInfo to each element.
        clans = ByteReaderUtils.ReadEnumerable<ClanInfo>(data__, InformerEventsIo.ReadClanInfo);
        impl__.FindResult(serial, clans);
        waiter__.Processed(null);
      }
      catch (InvokationException error)
      {
        log__.Info("FindResult failed: {0}", error);
        waiter__.Failed(error.Result, error.Message); 
      }
      catch (Exception error)
      {
        log__.Error(error, "FindResult failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception"); 
      }
    }

    static RouterType[] CreateRouting()
    {
      // Six slots let command numbers 1 to 5 index the table directly. Slot 0 stays null and is
      // rejected like an unknown number. Example: 3 routes to ClanProfile, while 0 or 6 fails with
      // Unknown command.
      RouterType[] r = new RouterType[6];
      r[1] = Info;
      r[2] = UserProfile;
      r[3] = ClanProfile;
      r[4] = BattleData;
      r[5] = FindResult;
      return r;
    }

    /// <summary>
    /// Every route has this signature. The routes are static and receive the implementation and
    /// logger as arguments, so one table serves every handler instance.
    /// </summary>
    public delegate void RouterType(IInformerEvents iface, ILogger log, IReplyWaiter waiter, ByteReader data);

    public void ObjectCommand(IReplyWaiter waiter, ByteReader data)
    {
      int cid = data.Read7BitEncodedInt();
      // The range is checked before indexing, so a negative or too large number (for example 9)
      // gets a failure reply instead of an IndexOutOfRangeException. The rest of that message is
      // left unread.
      if (cid < 0 || cid >= RoutingTable.Length || RoutingTable[cid] == null)
      {
        _log.Error("Unknown command {0} received", cid);
        waiter.Failed(InvokationResult.Unexpected, "Unknown command");
        return;
      }
      RoutingTable[cid](_impl, _log, waiter, data);
    }
  }
  /// <summary>
  /// Only wraps ByteWriter.WriteString as a static method.
  /// </summary>
  public sealed class InformerIo
  {
    public InformerIo()
    {
    }
    
    #region System.String

    public static void WriteString(ByteWriter data, string value)
    {
      data.WriteString(value);
    }
    #endregion // System.String
  }
  /// <summary>
  /// Sends every IInformer call to _pipe1 and then to _pipe2. The second pipe is not called if the
  /// first one throws.
  /// </summary>
  public sealed class InformerTee: IInformerBase, IInformer
  {
    IInformer _pipe1;
    IInformer _pipe2;
    public InformerTee(IInformer pipe1, IInformer pipe2)
    {
      _pipe1 = pipe1;
      _pipe2 = pipe2;
    }

    public static InformerTee Instantiate(IInformer pipe1, IInformer pipe2)
    {
      return new InformerTee(pipe1, pipe2);
    }


    public void GetInfo(int kind, ObjectId id)
    {
      _pipe1.GetInfo(kind, id);
      _pipe2.GetInfo(kind, id);
    }
  
    public void Profile(int kind, ObjectId id)
    {
      _pipe1.Profile(kind, id);
      _pipe2.Profile(kind, id);
    }
  
    public void RecommendedClans(int serial, int country, int rating)
    {
      _pipe1.RecommendedClans(serial, country, rating);
      _pipe2.RecommendedClans(serial, country, rating);
    }
  
    /// <summary>
    /// Both pipes receive the same tokens enumerable and may each enumerate it.
    /// </summary>
    public void FindClans(int serial, IEnumerable<string> tokens)
    {
      _pipe1.FindClans(serial, tokens);
      _pipe2.FindClans(serial, tokens);
    }
  }
  /// <summary>
  /// Formats calls like EditorLogger, but with the prefix IInformer, and adds each line to _feed.
  /// </summary>
  public sealed class InformerLogger: IInformerBase, IInformer
  {
    ICollection<string> _feed;
    ObjectId _id;
    public InformerLogger(ICollection<string> feed, ObjectId id)
    {
      _feed = feed;
      _id = id;
    }

    public InformerLogger(ICollection<string> feed)
    {
      _feed = feed;
    }

    public static InformerLogger Instantiate(ICollection<string> feed, ObjectId id)
    {
      return new InformerLogger(feed, id);
    }

    public static InformerLogger Instantiate(ICollection<string> feed)
    {
      return new InformerLogger(feed);
    }


    public void GetInfo(int kind, ObjectId id)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IInformer.GetInfo");
      if (! _id.Empty)
      {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
  
      sb.Append(kind);
      sb.Append(", ");
  
      sb.Append(id);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  
    public void Profile(int kind, ObjectId id)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IInformer.Profile");
      if (! _id.Empty)
      {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
  
      sb.Append(kind);
      sb.Append(", ");
  
      sb.Append(id);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  
    public void RecommendedClans(int serial, int country, int rating)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IInformer.RecommendedClans");
      if (! _id.Empty)
      {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
  
      sb.Append(serial);
      sb.Append(", ");
  
      sb.Append(country);
      sb.Append(", ");
  
      sb.Append(rating);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  
    public void FindClans(int serial, IEnumerable<string> tokens)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("IInformer.FindClans");
      if (! _id.Empty)
      {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
  
      sb.Append(serial);
      sb.Append(", ");
  
      // Tokens are listed through Output.AppendEnumerable instead of the collection's own
      // ToString.
      Output.AppendEnumerable<string>(sb, tokens);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  }
}
