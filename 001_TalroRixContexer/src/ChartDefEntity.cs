/*
 * Rebuilds the chart's element list from the model objects of every project that ProjectService
 * returns. Existing elements are indexed by their Tag, and each model object found in the tag
 * index is removed from it and kept. Any object not found becomes a new ChartDefElement: a group
 * for each frame, a class for each entity or context, a label for each attribute or property, and
 * a connector for each link between them. Whatever is still left in the index at the end is
 * deleted from dataList. Frames, entities and properties are visited before the links that point
 * at them, so lookups can find their new elements.
 */
namespace TalroRix.Contexer
{
  using System.Collections.Generic;

  using TalroRix.Contexer.Profile;




  /// <summary>
  /// チャート
  /// </summary>
  public class ChartDefEntity : DefEntity
  {
    /// <summary>
    /// 初期化
    /// </summary>
    public ChartDefEntity(Project project) : base(project, "Chart")
    {
      this.EnumProps(typeof(ChartDefElement));
    }

    /// <summary>
    /// データ作成
    /// </summary>
    public override EntityData CreateData()
    {
      // Builds a blank label-kind element with no id and no source object.
      return new ChartDefElement(this, null, "ラベル", null);
    }

    /// <summary>
    /// データ再構成
    /// </summary>
    internal override void Refresh()
    {
      var getService = project.DataHub.GetService<ProjectService>();
      var frameChartMap = new Dictionary<Frame, ChartDefElement>(); // フレームごとのグループ
      var contextMap = new Dictionary<Context, ChartDefElement>(); // コンテクストごとのデータ
      var entityMap = new Dictionary<Entity, ChartDefElement>(); // エンティティごとのデータ
      var propertyMap = new Dictionary<Context.Property, ChartDefElement>(); // プロパティごとのデータ

      // Indexes existing elements by Tag, which is what is removed when a matching model object is
      // found again. Elements with a null Tag are never indexed, so they are never deleted.
      // Dictionary.Add throws if two elements share a tag.
      var restMap = new Dictionary<object, ChartDefElement>();
      foreach (var item in this.dataList)
        if ((item as ChartDefElement)?.Tag is { } tag)
          restMap.Add(tag, (ChartDefElement)item);

      foreach (var item in getService.GetProjects())
      {
        foreach (var source in item.FrameList)
        {
          if (restMap.ContainsKey(source))
            _ = restMap.Remove(source);
          else
          {
            var data = new ChartDefElement(this, source.Id, "グループ", source);
            data.見出し = source.Id;
            this.AddData(data);
            // Only frames created in this pass are recorded, so only they can become a context's
            // group further down.
            frameChartMap[source] = data;
          }
        }

        foreach (var classData in item.EntityList)
        {
          // DefEntity instances, this chart included, are model definitions and get no chart node.
          if (!(classData is DefEntity))
          {
            // For a kept entity, TryGetValue hands back its existing element, so its attributes
            // can still be grouped under it.
            if (restMap.TryGetValue(classData, out var data))
              _ = restMap.Remove(classData);
            else
            {
              data = new ChartDefElement(this, classData.Id, "クラス", classData);
              this.AddData(data);
              _ = entityMap[classData] = data;
            }

            foreach (var source in classData.AttributeList)
            {
              if (restMap.ContainsKey(source))
                _ = restMap.Remove(source);
              else
              {
                var data2 = new ChartDefElement(this, source.Id, "ラベル", source);
                data2.グループ = data.GetKeyValue();
                this.AddData(data2);
              }
            }
          }
        }

        foreach (var context in item.ContextClassList)
        {
          // Contexts bound to a SpecEntity are skipped here, along with their entity connector and
          // property labels.
          if (!(context.EntityClass is SpecEntity))
          {
            if (restMap.TryGetValue(context, out var data))
              _ = restMap.Remove(context);
            else
            {
              data = new ChartDefElement(this, context.Id, "クラス", context);
              this.AddData(data);
              _ = contextMap[context] = data;
            }

            // This runs for both kept and new contexts, so a context's group follows its frame
            // whenever that frame's element was created in this pass.
            if (context.Frame != null && frameChartMap.TryGetValue(context.Frame, out var frameData))
              data.グループ = frameData.GetKeyValue();

            // The connector's tag is the string itself, so it is matched by string equality. For
            // example, context "A" bound to entity "B" gives "AtoB".
            var sourceId = context.Id + "to" + context.EntityClass.Id;
            if (restMap.ContainsKey(sourceId))
              _ = restMap.Remove(sourceId);
            else
            {
              var data2 = new ChartDefElement(this, sourceId, "接続線", sourceId);
              // Each endpoint is set only when its element was created in this pass. Otherwise
              // that end stays unset.
              if (contextMap.TryGetValue(context, out var data3))
                data2.開始点 = data3.GetKeyValue();

              if (entityMap.TryGetValue(context.EntityClass, out data3))
                data2.終了点 = data3.GetKeyValue();

              this.AddData(data2);
            }

            foreach (var property in context.PropertyList)
            {
              if (restMap.ContainsKey(property))
                _ = restMap.Remove(property);
              else
              {
                var data2 = new ChartDefElement(this, property.Id, "ラベル", property);
                data2.グループ = data.GetKeyValue();
                // Key properties get a different font value so that they stand out from the other
                // labels.
                if (property.IsKey)
                  data2.フォント = "\n\nBold";

                this.AddData(data2);
                _ = propertyMap[property] = data2;
              }
            }
          }
        }

        foreach (var source in item.contextRelations)
        {
          // A new relation produces at most one connector. It joins the home and away properties
          // of the first correspondence whose away side is a property and whose home is not null.
          // If no correspondence qualifies, the relation gets no element.
          if (restMap.ContainsKey(source))
            _ = restMap.Remove(source);
          else
            foreach (var correspondence in source.KeyCorrespondences)
              if (correspondence.AwayValueType == Context.Relation.ValueType.Property && correspondence.Home is { } homeProp)
              {
                var data = new ChartDefElement(this, source.Id, "接続線", source);
                data.見出し = source.Id;
                if (propertyMap.TryGetValue(homeProp, out var data2))
                  data.開始点 = data2.GetKeyValue();

                if (propertyMap.TryGetValue(correspondence.Away, out data2))
                  data.終了点 = data2.GetKeyValue();

                this.AddData(data);
                break;
              }
        }

        foreach (var source in item.EntityRelationList)
        {
          if (restMap.ContainsKey(source))
            _ = restMap.Remove(source);
          else
          {
            // The connector joins the elements of the home and away entities, when those were
            // created in this pass.
            var data = new ChartDefElement(this, source.Id, "接続線", source);
            data.見出し = source.Id;
            if (entityMap.TryGetValue(source.HomeEntity, out var data2))
              data.開始点 = data2.GetKeyValue();

            if (entityMap.TryGetValue(source.AwayEntity, out data2))
              data.終了点 = data2.GetKeyValue();

            this.AddData(data);
          }
        }

        // This second pass has to follow the first context loop, because it reads contextMap.
        // Unlike that loop, it does not skip SpecEntity contexts.
        foreach (var context in item.ContextClassList)
        {
          if (context.IsExtended) // 展開線
          {
            // Two connectors are made for each extended context, and their string tags are built
            // from its Id. One connector runs to the axis context and the other to the content
            // context.
            var sourceId = context.Id + "_展開軸";
            if (restMap.ContainsKey(sourceId))
              _ = restMap.Remove(sourceId);
            else
            {
              var data = new ChartDefElement(this, sourceId, "接続線", sourceId);
              if (contextMap.TryGetValue(context, out var data2))
                data.開始点 = data2.GetKeyValue();

              if (contextMap.TryGetValue(context.ExtendInfo.AxisContext, out data2))
                data.終了点 = data2.GetKeyValue();

              this.AddData(data);
            }

            sourceId = context.Id + "_展開内容";
            if (restMap.ContainsKey(sourceId))
              _ = restMap.Remove(sourceId);
            else
            {
              var data = new ChartDefElement(this, sourceId, "接続線", sourceId);
              if (contextMap.TryGetValue(context, out var data2))
                data.開始点 = data2.GetKeyValue();

              if (contextMap.TryGetValue(context.ExtendInfo.ContentContext, out data2))
                data.終了点 = data2.GetKeyValue();

              this.AddData(data);
            }
          }
        }
      }

      // 不要データ削除
      foreach (var item in restMap.Values)
        _ = this.dataList.Remove(item);
    }
  }
}
