/*
 * Keeps the driving score for a bus line. OnInitialize reads thresholds and point values from the
 * ScoreManagement text resource, then subscribes to driving events. Collisions, brakes, bad turns
 * and speeding add to per-category infraction counters, while bus stops add points directly and
 * checkpoint reports build running totals. When the line's completion time arrives, a time bonus
 * is chosen against the thresholds read in InitializeScore, and each counter times its XML
 * evaluation, plus the checkpoint share, is added to the score. ScoreScreenShown turns the final
 * score into stars and broadcasts score, stars and completion time.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;

public class ScoreActivity : Activity {
    // Variables del BusLineService y BusService
    private BusLineService busLineService;
    private BusService busService;

    // Variables básicas para las puntuaciones
    private short currentScore;
    private byte currentStars;
    private short oneStarScore;
    private short twoStarScore;
    private short threeStarScore;

    // Valores del diccionario de las puntuaciones por tiempo y velocidad y sus variables
    Dictionary<string, short> timeScoreDictionary;
    private short highSpeedValue;

    // Valores para las evaluaciones del XML y sus variables
    private short badTurnEvaluation;
    private short brakeEvaluation;
    private short collisionEvaluation;
    private short speedEvaluation;
    private short checkpointEvaluation;

    //Valores del diccionario de las puntuaciones de frenar y collisionar y sus variables
    Dictionary<string, float> brakeValuesDictionary;
    Dictionary<string, byte> brakeScoreDictionary;

    Dictionary<string, short> collisionValuesDictionary;
    Dictionary<string, short> collisionScoreDictionary;

    // Valores del diccionario de las puntuaciones de estar parado y sus variables
    Dictionary<string, short> stopPerfectionScoreDictionary;

    private float currentLineBaseTime;
    private float currentLineGoodInterval;
    private float currentLineNormalInterval;
    private float lineCompletionTime;

    private int totalCheckpointsCrossed;
    private int totalCheckpoints;

    /// <summary>
    /// These counters are weighted sums, not event counts. Collisions and brakes add the XML score
    /// of the matched band, while bad turns and speeding add 1 each.
    /// </summary>
    private short brakeInfractionCount;
    private short collisionInfractionCount;
    private short turnInfractionCount;
    private short speedInfractionCount;

    public ScoreActivity() : base() {
	}

    protected override void OnInitialize() {
        base.OnInitialize();

        // Diccionarios
        brakeScoreDictionary = new Dictionary<string, byte>();
        brakeValuesDictionary = new Dictionary<string, float>();
        collisionScoreDictionary = new Dictionary<string, short>();
        collisionValuesDictionary = new Dictionary<string, short>();
        stopPerfectionScoreDictionary = new Dictionary<string, short>();
        timeScoreDictionary = new Dictionary<string, short>();

        // Services
        busLineService = Game.GetService<BusLineService>();
        busService = Game.GetService<BusService>();

        currentScore = 0;
        currentStars = 0;
        brakeInfractionCount = 0;
        collisionInfractionCount = 0;
        speedInfractionCount = 0;
        turnInfractionCount = 0;

        // The dictionaries must exist before LoadScoreInfo fills them. The config is loaded before
        // any listener is registered, so no handler can read an empty dictionary.
        LoadScoreInfo();

        // Registro de los listeners
        Notifications<int>.AddListener("OnNewBusLineInitialized", InitializeScore);

        Notifications<byte>.AddListener("BusStopPerfection", BusStopPerfection);

        Notifications<float>.AddListener("BusLineCompletionTime", CalculateTimeAndSatisfactionScore);
        Notifications.AddListener("ScoreScreenShown", ScoreScreenShown);
        Notifications.AddListener("BusCollisionDetected", BusCollisionDetected);

        Notifications<float>.AddListener("EvaluateVelocity", EvaluateVelocity);
        Notifications<float>.AddListener("EvaluateBrake", EvaluateBrake);
        Notifications.AddListener("EvaluateBadTurn", EvaluateBadTurn);

        Notifications<int, int>.AddListener("OnTotalCheckPointsCrossed", OnTotalCheckPointsCrossed);

        Notifications<int>.AddListener("OnTrafficWrongWay", OnTrafficWrongWay);
        Notifications<int>.AddListener("OnTrafficNonStop", OnTrafficNonStop);
        Notifications<int>.AddListener("OnTrafficRedLight", OnTrafficRedLight);

        // Announces this activity by Name; SimulatorActivity counts these announcements to know
        // when all its children are ready.
        Notifications<string>.Invoke("OnActivityInitializated", Name);
    }

    protected override void OnDeInitialize() {
        base.OnDeInitialize();

        Notifications<int>.RemoveListener("OnNewBusLineInitialized", InitializeScore);

        Notifications<byte>.RemoveListener("BusStopPerfection", BusStopPerfection);

        Notifications<float>.RemoveListener("BusLineCompletionTime", CalculateTimeAndSatisfactionScore);
        Notifications.RemoveListener("ScoreScreenShown", ScoreScreenShown);
        Notifications.RemoveListener("BusCollisionDetected", BusCollisionDetected);

        Notifications<float>.RemoveListener("EvaluateVelocity", EvaluateVelocity);
        Notifications<float>.RemoveListener("EvaluateBrake", EvaluateBrake);
        Notifications.RemoveListener("EvaluateBadTurn", EvaluateBadTurn);

        Notifications<int, int>.RemoveListener("OnTotalCheckPointsCrossed", OnTotalCheckPointsCrossed);

        Notifications<int>.RemoveListener("OnTrafficWrongWay", OnTrafficWrongWay);
        Notifications<int>.RemoveListener("OnTrafficNonStop", OnTrafficNonStop);
        Notifications<int>.RemoveListener("OnTrafficRedLight", OnTrafficRedLight);
    }

    // --------------------------------Tratamiento XML para la puntuación-------------------------------- 

    void LoadScoreInfo() {
        XmlDocument xmlLevelInfo = new XmlDocument();
        TextAsset pointsXML = (TextAsset)Resources.Load("ScoreManagement", typeof(TextAsset));
        // Resources.Load must find a TextAsset named ScoreManagement, otherwise pointsXML is null
        // and reading .text throws.
        xmlLevelInfo.LoadXml(pointsXML.text);

        XmlNode myXmlNode = xmlLevelInfo.FirstChild;
        XmlNodeList myNodeList = xmlLevelInfo.ChildNodes;

        // The node read below is the document's second top-level node, which replaces the
        // FirstChild value.
        myXmlNode = myNodeList[1];

        if (myXmlNode != null) {
            // Carga de la puntuación inicial
            currentScore = Convert.ToInt16(myXmlNode["StartingScore"].InnerText);

            // Carga de los umbrales para el número de estrellas
            oneStarScore = Convert.ToInt16(myXmlNode["OneStarScore"].InnerText);
            twoStarScore = Convert.ToInt16(myXmlNode["TwoStarScore"].InnerText);
            threeStarScore = Convert.ToInt16(myXmlNode["ThreeStarScore"].InnerText);

            // Cargar los valores de la puntuación por intervalos de tiempo
            XmlNodeList timeScore = myXmlNode.SelectNodes("TimeScore");
            timeScoreDictionary.Add("firstInterval", Convert.ToInt16(timeScore[0]["FirstInterval"].InnerText));
            timeScoreDictionary.Add("secondInterval", Convert.ToInt16(timeScore[0]["SecondInterval"].InnerText));
            timeScoreDictionary.Add("thirdInterval", Convert.ToInt16(timeScore[0]["ThirdInterval"].InnerText));

            // Cargar los valores de la velocidad máxima
            XmlNodeList speedScore = myXmlNode.SelectNodes("SpeedScore");
            highSpeedValue = Convert.ToInt16(speedScore[0]["HighSpeedValue"].InnerText);

            // Cargar los valores de los XML para las puntuaciones de frenar
            XmlNodeList brakeScore = myXmlNode.SelectNodes("/ScoreManagement/BrakeScore/*");
            brakeValuesDictionary.Add("firstInterval", Convert.ToSingle(brakeScore[0].SelectSingleNode("Value").InnerText));
            brakeScoreDictionary.Add("firstInterval", Convert.ToByte(brakeScore[0].SelectSingleNode("Score").InnerText));

            brakeValuesDictionary.Add("secondInterval", Convert.ToSingle(brakeScore[1].SelectSingleNode("Value").InnerText));
            brakeScoreDictionary.Add("secondInterval", Convert.ToByte(brakeScore[1].SelectSingleNode("Score").InnerText));

            brakeValuesDictionary.Add("thirdInterval", Convert.ToSingle(brakeScore[2].SelectSingleNode("Value").InnerText));
            brakeScoreDictionary.Add("thirdInterval", Convert.ToByte(brakeScore[2].SelectSingleNode("Score").InnerText));

            //Cargar los valores de los XML para las puntuaciones de colisionar
            XmlNodeList collisionScore = myXmlNode.SelectNodes("/ScoreManagement/CollisionScore/*");
            collisionValuesDictionary.Add("firstInterval", Convert.ToInt16(collisionScore[0].SelectSingleNode("Value").InnerText));
            collisionScoreDictionary.Add("firstInterval", Convert.ToInt16(collisionScore[0].SelectSingleNode("Score").InnerText));

            collisionValuesDictionary.Add("secondInterval", Convert.ToInt16(collisionScore[1].SelectSingleNode("Value").InnerText));
            collisionScoreDictionary.Add("secondInterval", Convert.ToInt16(collisionScore[1].SelectSingleNode("Score").InnerText));

            collisionValuesDictionary.Add("thirdInterval", Convert.ToInt16(collisionScore[2].SelectSingleNode("Value").InnerText));
            collisionScoreDictionary.Add("thirdInterval", Convert.ToInt16(collisionScore[2].SelectSingleNode("Score").InnerText));

            // Cargar los valores de la puntuación al realizar las paradas
            XmlNodeList stopPerfectionScore = myXmlNode.SelectNodes("StopPerfectionScore");
            stopPerfectionScoreDictionary.Add("onePoint", Convert.ToInt16(stopPerfectionScore[0]["OnePoint"].InnerText));
            stopPerfectionScoreDictionary.Add("twoPoints", Convert.ToInt16(stopPerfectionScore[0]["TwoPoints"].InnerText));
            stopPerfectionScoreDictionary.Add("threePoints", Convert.ToInt16(stopPerfectionScore[0]["ThreePoints"].InnerText));
            stopPerfectionScoreDictionary.Add("fourPoints", Convert.ToInt16(stopPerfectionScore[0]["FourPoints"].InnerText));

            // Cargar las evaluaciones de las infracciones de la satisfacción
            brakeEvaluation = Convert.ToInt16(myXmlNode["BrakeSatisfactionEvaluation"].InnerText);
            badTurnEvaluation = Convert.ToInt16(myXmlNode["BadTurnsSatisfactionEvaluation"].InnerText);
            collisionEvaluation = Convert.ToInt16(myXmlNode["CollisionSatisfactionEvaluation"].InnerText);
            speedEvaluation = Convert.ToInt16(myXmlNode["SpeedSatisfactionEvaluation"].InnerText);

            checkpointEvaluation = Convert.ToInt16(myXmlNode["CheckpointsNotCrossed"].InnerText);
        }
    }

    void InitializeScore(int newLineStops) {
        // Time thresholds come from the current line. Until this runs they are 0, and every
        // completion time then falls into the third interval.
        currentLineBaseTime = busLineService.TimeEstimated;
        currentLineGoodInterval = busLineService.GoodTimeInterval;
        currentLineNormalInterval = busLineService.NormalTimeInterval;
    }

    void ScoreScreenShown() {
        // Establecer el número de estrellas obtenidas
        if (currentScore >= threeStarScore) {
            currentStars = 3;
        } else if (currentScore >= twoStarScore) {
            currentStars = 2;
        } else if (currentScore >= oneStarScore) {
            currentStars = 1;
        }

        Notifications<int, int, float>.Invoke("FinalScoreCalculated", currentScore, currentStars, lineCompletionTime);
    }

    // Cálculo de la puntuación basada en el tiempo y en las infracciones de la satisfacción
    void CalculateTimeAndSatisfactionScore(float time) {
        // Puntuación basada en el tiempo
        if (time < (currentLineBaseTime + currentLineGoodInterval)) {
            currentScore += timeScoreDictionary["firstInterval"];
        } else if (time < (currentLineBaseTime + currentLineGoodInterval + currentLineNormalInterval)) {
            currentScore += timeScoreDictionary["secondInterval"];
        } else {
            currentScore += timeScoreDictionary["thirdInterval"];
        }

        Debug.Log("SCORE DESPUÉS DE EVALUAR EL TIEMPO: " + currentScore);

        lineCompletionTime = time;

        // Penalties are applied after the time bonus. The counters are not cleared here.
        EvaluateSatisfaction();
    }

    // Puntuación con sistema de penalizaciones para la Satisfacción (Tiempo no incluido)
    void EvaluateSatisfaction() {
        // Penalización de las frenadas : número de infracciones  * puntuación de evaluación
        int brakePenalization = brakeInfractionCount * brakeEvaluation;
        Debug.Log("PENALIZACIÓN DE FRENADAS: número de infracciones = " + brakeInfractionCount + ". Se restarán " + brakePenalization);

        // Penalización de los giros : número de infracciones  * puntuación de evaluación
        int turnPenalization = turnInfractionCount * badTurnEvaluation;
        Debug.Log("PENALIZACIÓN DE GIROS: número de infracciones = " + turnInfractionCount + ". Se restarán " + turnPenalization);

        // Penalización de las colisiones : número de infracciones  * puntuación de evaluación
        int collisionPenalization = collisionInfractionCount * collisionEvaluation;
        Debug.Log("PENALIZACIÓN DE COLISIONES: número de infracciones = " + collisionInfractionCount + ". Se restarán " + collisionPenalization);

        // Penalización de velocidad : número de infracciones * puntuación de evaluación
        int speedPenalization = speedInfractionCount * speedEvaluation;
        Debug.Log("PENALIZACIÓN DE VELOCIDAD: número de infracciones = " + speedInfractionCount + ". Se restarán " + speedPenalization);

        //(número de checkpoints cruzados  /  número de checkpoints) * puntuación de evaluación
        float checkpointPenalizationPercentage = (totalCheckpointsCrossed / Convert.ToSingle(totalCheckpoints));
        int checkpointPenalization = Mathf.RoundToInt(checkpointPenalizationPercentage * checkpointEvaluation);
        Debug.Log("PENALIZACIÓN DE CHECKPOINTS: número de chekpoints = " + totalCheckpointsCrossed + "/" + totalCheckpoints
            + ". Se restarán " + checkpointPenalization);

        currentScore += Convert.ToInt16(checkpointPenalization);

        Debug.Log("SCORE DESPUÉS DE EVALUAR LOS CHECKPOINT: " + currentScore);

        // The sum is computed as an int and converted back; Convert.ToInt16 throws
        // OverflowException if it leaves the short range.
        currentScore = Convert.ToInt16(currentScore + brakePenalization + turnPenalization + collisionPenalization + speedPenalization);
        Debug.Log("SCORE DESPUÉS DE EVALUAR LA SATISFACCIÓN: " + currentScore);
    }

    // Puntuación basada en las paradas del bus
    void BusStopPerfection(byte collidersInStop) {
        short perfectionScore = 0;

        // Values other than 1 to 4, including 0, leave perfectionScore at 0 and add nothing.
        switch (collidersInStop) {
            case 1:
                perfectionScore = stopPerfectionScoreDictionary["onePoint"];
                break;
            case 2:
                perfectionScore = stopPerfectionScoreDictionary["twoPoints"];
                break;
            case 3:
                perfectionScore = stopPerfectionScoreDictionary["threePoints"];
                break;
            case 4:
                perfectionScore = stopPerfectionScoreDictionary["fourPoints"];
                break;
        }

        currentScore += perfectionScore;
        Debug.Log("SCORE DESPUÉS DE EVALUAR LA PARADA: " + currentScore);
    }

    void BusCollisionDetected() {
        short velocity = busService.CurrentVelocity;
        short collisionInfractionValue = 0;

        // Speed at impact picks the band by the first Value it is below. For example, Values 10
        // and 30 with a speed of 20 give the second Score, and a speed of 30 or more gives the
        // third.
        if (velocity < (collisionValuesDictionary["firstInterval"])) {
            collisionInfractionValue = collisionScoreDictionary["firstInterval"];
        } else if (velocity < (collisionValuesDictionary["secondInterval"])) {
            collisionInfractionValue = collisionScoreDictionary["secondInterval"];
        } else {
            collisionInfractionValue = collisionScoreDictionary["thirdInterval"];
        }

        collisionInfractionCount += collisionInfractionValue;

        // Only a positive band score raises InfractionWarning.
        if (collisionInfractionValue > 0) {
            Notifications.Invoke("InfractionWarning");
        }

        Debug.Log("PENALIZACIONES ACUMULADAS DE COLISION = " + collisionInfractionCount);
    }

    void EvaluateBrake(float maxBrakeValue) {
        byte brakeInfractionValue = 0;

        // The peak brake value is banded the same way as collision speed, using float thresholds,
        // and a positive band score raises DrivingSoftnessWarning.
        if (maxBrakeValue < brakeValuesDictionary["firstInterval"]) {
            brakeInfractionValue = brakeScoreDictionary["firstInterval"];
        } else if (maxBrakeValue < brakeValuesDictionary["secondInterval"]) {
            brakeInfractionValue = brakeScoreDictionary["secondInterval"];
        } else {
            brakeInfractionValue = brakeScoreDictionary["thirdInterval"];
        }

        brakeInfractionCount += brakeInfractionValue;

        if (brakeInfractionValue > 0) {
            Notifications.Invoke("DrivingSoftnessWarning");
        }

        Debug.LogWarning("MAX VALUE DEL FRENO : " + maxBrakeValue + ". Penalizaciones acumuladas = " + brakeInfractionCount);
    }

    void EvaluateBadTurn() {
        Debug.Log("MAL GIRO");

        // Each bad turn adds exactly 1 and raises the warning every time.
        turnInfractionCount++;
        Notifications.Invoke("DrivingSoftnessWarning");

        Debug.LogWarning("MAL GIRO DETECTADO. Penalizaciones acumuladas = " + turnInfractionCount);
    }

    // Evaluar si se ha excedido la velocidad máxima
    void EvaluateVelocity(float maxSpeedValue) {
        // Only a peak strictly above highSpeedValue counts; a peak equal to it does not.
        if (maxSpeedValue > highSpeedValue) {
            speedInfractionCount++;

            Debug.LogWarning("INFRACCIÓN DE VELOCIDAD : Penalizaciones acumuladas = " + speedInfractionCount);

            Notifications.Invoke("InfractionWarning");
        }
    }

    void OnTrafficWrongWay(int segmentId) {
    }

    void OnTrafficNonStop(int signalId) {
    }

    void OnTrafficRedLight(int signalId) {
    }

    // Evaluar si se han cruzado los checkpoints o no
    void OnTotalCheckPointsCrossed(int nPoints, int nCrossed) {
        // Both totals add up across calls rather than being replaced.
        totalCheckpoints += nPoints;
        totalCheckpointsCrossed += nCrossed;
    }
}
