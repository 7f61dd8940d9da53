/*
 * Drives the loading overlay: a fill gauge with percentage text, a label that cycles through dots
 * every 30 frames, and a random tip chosen each time the object is enabled. The tip list is filled
 * once in Awake, which runs before the first OnEnable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StateNowLoading : SingletonMonoBehaviour<StateNowLoading>
{

	[SerializeField]
	private UISprite earth;
	[SerializeField]
	private UILabel gaugeText;
	[SerializeField]
	public UILabel loadingLabel;
	[SerializeField]
	public UILabel tipsLabel;
	public string LoadingText;
	private int flame;
	private List<string> tipsList = new List<string>();

	public void Awake()
	{
		if (this != Instance)
		{
			Destroy(this);
			return;
		}

        // The tips are filled here rather than in Start because OnEnable reads the list and runs
        // before Start.
        setTipsList();
	}

	private void Start()
	{
		// setLabel reads this text, so the animated label shows it from frame 30 onward.
		LoadingText = "ろーでぃんぐ";
		InitializeGauge();
	}

	private void Update()
	{
		setLabel();
	}

	public void OnEnable()
	{
		// The index ranges from 0 to Count minus 1, because the integer Range excludes its
		// maximum.
		int num = UnityEngine.Random.Range(0, tipsList.Count);
		tipsLabel.text = tipsList[num];
	}

	public void InitializeGauge()
	{
		// Resets to a full fill with no percentage shown.
		gaugeText.text = string.Empty;
		earth.fillAmount = 1;
	}

	public void SetGauge(float percent)
	{
		// percent is a fraction from 0 to 1, rounded up for display. For example, 0.423 shows 43%
		// while the fill stays at 0.423.
		gaugeText.text = Mathf.CeilToInt(percent * 100) + "%";
		earth.fillAmount = percent;
	}

	private void setLabel()
	{
		// Frame counter for the dot animation. Frames 30, 60, 90 and 120 show zero to three dots,
		// and then the counter resets, so one cycle lasts 120 frames and its speed follows the
		// frame rate.
		flame++;
		if (flame == 30)
		{
			loadingLabel.text = LoadingText;
		}
		else if (flame == 60)
		{
			loadingLabel.text = LoadingText + ".";
		}
		else if (flame == 90)
		{
			loadingLabel.text = LoadingText + "..";
		}
		else if (flame == 120)
		{
			loadingLabel.text = LoadingText + "...";
			flame = 0;
		}
	}

	/// <summary>
	/// Tips are appended in topic groups; OnEnable picks any one of them at random.
	/// </summary>
	private void setTipsList()
	{
		//おでかけで出現するキャラクターについて
		tipsList.Add("特別な時間帯にしか" + "\n" + "出現しない" + "\n" + "キャラクターがいるよ");
		tipsList.Add("特別な天気のときにしか" + "\n" + "出現しない" + "\n" + "キャラクターがいるよ");
		tipsList.Add("朝 4:00 ~ 12:00" + "\n" + "昼 12:00 ~ 20:00" + "\n" + "夜 20:00 ~ 4:00");
		tipsList.Add("天気の情報が取得できないときは" + "\n" + "晴れとして扱われるよ");
		//レジェンドドロップゲームについて
		tipsList.Add("ドロップは" + "\n" + "10をつくると消えるよ");
		tipsList.Add("コンボは" + "\n" + "ドロップを4つ使って" + "\n" + "10をつくるとつながるよ");
		tipsList.Add("コンボがつながると" + "\n" + "攻撃力が上がるよ");
		tipsList.Add("ドロップとなかまには" + "\n" + "4種類の属性があるよ");
		tipsList.Add("火属性は" + "\n" + "草属性に強いよ");
		tipsList.Add("水属性は" + "\n" + "火属性に強いよ");
		tipsList.Add("雷属性は" + "\n" + "水属性に強いよ");
		tipsList.Add("草属性は" + "\n" + "雷属性に強いよ");
		tipsList.Add("ピンクのドロップを消すと" + "\n" + "HPを回復させることができるよ");
		tipsList.Add("じかんゲージが0になると" + "\n" + "ターンが進行するよ");
		tipsList.Add("ターンが進行すると" + "\n" + "敵が攻撃してくるよ");
		tipsList.Add("クリアできないときは" + "\n" + "チーム編成を" + "\n" + "見直してみよう");
		tipsList.Add("なかまの左上にOKが出たら" + "\n" + "タップでスキルが使えるよ");
		tipsList.Add("なかまの左上の数字は" + "\n" + "4つのドロップで" + "\n" + "10をつくると減るよ");
		tipsList.Add("なかまの左上の数字が0になると" + "\n" + "スキルが使えるよ");
		tipsList.Add("敵にタッチすると" + "\n" + "その敵を狙い撃ちできるよ");
		tipsList.Add("ドロップを動かせる時間は" + "\n" + "限られているよ" + "\n" + "じかんゲージに注意してね");
		//げんちょうへんさんの仕組みについて
		tipsList.Add("スコア×マーカーの値が" + "\n" + "マスターを上回ると" + "\n" + "マスターになれるよ");
		tipsList.Add("タマゴはマスターになると" + "\n" + "手に入れることができるよ");
		tipsList.Add("クリスタルはおでかけの" + "\n" + "初回クリア報酬などで" + "\n" + "手に入るよ");
		tipsList.Add("マイルは" + "\n" + "キャラクターとのおわかれでも" + "\n" + "手に入るよ");
		tipsList.Add("マイルは1日1回" + "\n" + "動画の閲覧でも手に入るよ");
		tipsList.Add("マイルは1日1回" + "\n" + "マスター情報の投稿でも" + "\n" + "手に入るよ");
		tipsList.Add("マーカーは" + "\n" + "おでかけの難易度によって" + "\n" + "おでかけクリアで手に入るよ");
		tipsList.Add("毎日ゲームを起動すると" + "\n" + "クリスタルやマイルを" + "\n" + "GETできるよ");
		tipsList.Add("ランクアップすると" + "\n" + "スタミナ・チームコストが" + "\n" + "上昇するよ");
		//そだてゲームの仕組みについて
		tipsList.Add("なかまを組み合わせて" + "\n" + "自分だけのチームを作ろう");
		tipsList.Add("なかまは4体" + "\n" + "チームに組み込めるよ");
		tipsList.Add("なかまを強化して" + "\n" + "チームを強くしよう");
		tipsList.Add("同じ属性のキャラクター同士を" + "\n" + "強化すると" + "\n" + "EXPにボーナスが付くよ");
		tipsList.Add("Lv.MAXで特殊なキャラクターを" + "\n" + "進化すると" + "\n" + "つよくなるよ");
		tipsList.Add("同じスキルを持った" + "\n" + "キャラクター同士を強化すると" + "\n" + "スキルLv.が上がることがあるよ");
		//しょうごうについて
		tipsList.Add("マスター数に応じて" + "\n" + "しょうごうが手に入るよ");
		tipsList.Add("ずかんの数に応じて" + "\n" + "しょうごうが手に入るよ");
		tipsList.Add("同じなかまをたくさん集めると" + "\n" + "しょうごうが手に入るよ");
		tipsList.Add("しょうごうは" + "\n" + "マスター情報のページから確認できるよ");
		//その他
		tipsList.Add("クレーンゲームをすると" + "\n" + "他の地域のキャラクターを" + "\n" + "手に入れることもあるよ");
		tipsList.Add("なまえは「そのた」から" + "\n" + "設定できるよ");
		tipsList.Add("機種変更やデータ移行に備えて" + "\n" + "引き継ぎコードを" + "\n" + "メモしておこう");
		tipsList.Add("アプリを削除すると" + "\n" + "セーブデータが消えて" + "\n" + "最初からになってしまうよ");
		tipsList.Add("アプリデータを削除すると" + "\n" + "セーブデータが消えて" + "\n" + "最初からになってしまうよ");
	}

	/// <summary>
	/// Frees unreferenced assets when the overlay is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		//http://dev.classmethod.jp/smartphone/iphone/massive-memory-warning-solution/#Play
		Resources.UnloadUnusedAssets();
    }
}
